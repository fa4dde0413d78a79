/*
 * Wraps a script body in a generated C# class that overrides DynamicMethod of a given base type,
 * compiles it in memory and exposes the resulting Type. The constructor only stores the source and
 * base type. Compilation runs on Compile or on the first read of CompiledType, using the default
 * references plus any names added through AddAssembly before then. Compiler errors go to
 * Debugger.Event and leave the compiled type null.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;


namespace SydaRel.API.Reflection.Emit
{
	public class CompiledScript
	{
		/// <summary>
		/// SelreVo.dll must be resolvable at compile time, because it is always added as a
		/// reference.
		/// </summary>
		static readonly string [] defaultAssemblies = { 
			"System.dll", 
			"System.Data.dll",
			"System.Windows.Forms.dll",
			"System.Xml.dll",
			"SelreVo.dll"
		};

		Type compiledType;
		string sourceCode;
		Type baseType;
		/// <summary>
		/// Read only when compilation runs, so names added after a successful compile have no
		/// effect until Compile is called again.
		/// </summary>
		readonly List<string> AdditionalAssemblies = new List<string> ();


		/// <summary>
		/// Doubled braces survive string.Format as single braces. {0} is the class name, {1} the
		/// base type and {2} the script as the method body, so the base type must have an
		/// overridable DynamicMethod(object).
		/// </summary>
		static readonly string codeTemplate =
@"
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Windows.Forms;


public class {0} : 
	{1}
{{
	protected override void DynamicMethod (object context)
	{{
// ----- user script code begin -----
{2}
// ----- user script code ended -----
	}}
}}
";

		public CompiledScript (string sourceCode, Type baseType)
		{
			this.sourceCode = sourceCode;
			this.baseType = baseType;
		}

		public void AddAssembly (string name)
		{
			AdditionalAssemblies.Add (name);
		}

		public Type CompiledType
		{
			get { 
				// A failed compile leaves the field null, so each later read tries to compile
				// again.
				if (compiledType == null)
					Compile ();

				return compiledType; 
			}
		}

		public void Compile ()
		{
			CompileInternal (sourceCode, baseType);
		}

		void CompileInternal (string sourceCode, Type baseType)
		{
			// C# spelling of the name, so nested and generic base types compile too.
			string baseTypeName = new CSharpCodeProvider ().GetTypeOutput (new CodeTypeReference (baseType));
			// Generic type names carry a backtick, which is not legal in an identifier; List`1
			// becomes Script_List_1.
			string genClassTypeName = string.Format ("Script_{0}", baseType.Name.Replace ('`', '_'));

			string code = string.Format (codeTemplate,
				genClassTypeName,
				baseTypeName,
				sourceCode
			);

			Debugger.Event ("Compiling script, class = {0}", genClassTypeName);

			CSharpCodeProvider csharp = new CSharpCodeProvider ();

			CompilerParameters cp = new CompilerParameters ();
			cp.ReferencedAssemblies.AddRange (defaultAssemblies);
			cp.ReferencedAssemblies.AddRange (AdditionalAssemblies.ToArray ());
			cp.GenerateInMemory = true;
			
			CompilerResults cr = csharp.CompileAssemblyFromSource (cp, code);

			if (cr.Errors.HasErrors)
			{
				Debugger.Event ("SCRIPT: \n\n===================\n{0}\n==================\n", code);

				foreach (CompilerError err in cr.Errors)
				{
					Debugger.Event ("Line: {0:d}, Error: {1}", err.Line, err.ErrorText);
				}
				
				Debugger.Event ("Compilation error");
				return;
			}

			// The template declares no namespace, so the bare class name finds the type.
			compiledType = cr.CompiledAssembly.GetType (genClassTypeName);

			Debugger.Event ("Compilation successful");
		}
	}
}
