using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using SydaRel.API;

namespace SydaRel.API.ClassManagement
{
	/// <summary>
	/// Copy of information needed to activate assembly.
	/// </summary>
	[Serializable()]
	public class AssemblyImage
	{
		/// <summary>
		/// Current domain assembly. Do not store.
		/// </summary>
		public static readonly AssemblyImage CurrentDomainAssembly = new AssemblyImage();

		/// <summary>
		/// This assemblies are not processed and not added to AssemblyImage.
		/// </summary>
		public static string[] IgnoreReferencedAssemblies = new string[]
        {
			"SydaRelAPI",
			};
        
		
		/// <summary>
		/// Raw assembly image in memory.
		/// </summary>
		public byte[] rawAssembly;

		/// <summary>
		/// Raw symbol store in memory (used for debugging).
		/// </summary>
		public byte[] rawSymbolStore;
		
		string location;
		string description;

		/// <summary>
		/// Load raw data from file.
		/// </summary>
		/// <param name="assemblyFileName"></param>
		/// <param name="rawAssembly"></param>
		/// <param name="rawSymbolStore">May return null.</param>
		public static void LoadFromFile(string assemblyFileName, out byte[] rawAssembly, out byte[] rawSymbolStore)
		{
			using(FileStream fs = File.OpenRead(assemblyFileName))
			{
				rawAssembly = new byte[fs.Length];
				fs.Read(rawAssembly, 0, rawAssembly.Length);

				// try debug info (.pdb file)
				string symbolStoreFileName = Path.ChangeExtension(assemblyFileName, ".pdb");
				if(File.Exists(symbolStoreFileName))
				{
					using(FileStream debugFs = File.OpenRead(symbolStoreFileName))
					{
						rawSymbolStore = new byte[debugFs.Length];
						debugFs.Read(rawSymbolStore, 0, rawSymbolStore.Length);
					}
				}
				else
				{
					rawSymbolStore = null;
				}
			}
		}

		/// <summary>
		/// Referenced assemblies.
		/// </summary>
		public AssemblyImage[] referencedAssemblies = new AssemblyImage[] { };
            
		/// <summary>
		/// Default constructor - current assembly scope.
		/// </summary>
		public AssemblyImage()
		{
		}


		/// <summary>
		/// Constructor from loaded assembly.
		/// </summary>
		/// <param name="assembly">Instance of two-file (exe or dll and pdb-file with the same name
		/// in the same directory) .NET assembly.</param>
		/// <param name="location">Full file name. If not specified, will be resolved through Assembly.CodeBase.</param>
		/// <param name="collectReferenced">Collect referenced assemblies.</param>
		public AssemblyImage(Assembly assembly, string location, bool collectReferenced)
		{
			if(location == null)
			{
				location = assembly.CodeBase;
				if(location == null)
				{
					throw new ApplicationException("Please specify assembly file location or load assembly directly from file.");
				}

				location = new Uri(location).LocalPath;
			}
			Module[] ml = assembly.GetModules();
			if(ml.Length > 1)
			{
				throw new NotSupportedException("Multi-module assemblies are not supported.");
			}

			this.location = location;
			LoadDataFromFile(location);
			
			if(collectReferenced)
			{
				CollectReferencedAssemblies(assembly);
			}
		}
              
		/// <summary>
		/// Create entirely with full file name.
		/// </summary>
		/// <param name="fileName"></param>
		public AssemblyImage(string fileName)
		{
			this.location = fileName;
			LoadDataFromFile(fileName);
		}

		
		/// <summary>
		/// Load assemblies from file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="assembly"></param>
		/// <returns></returns>
		public static AssemblyImage CreateAndLoad(string fileName, out Assembly assembly)
		{
			byte[] rawAssembly, rawSymbolStore;

			LoadFromFile(fileName, out rawAssembly, out rawSymbolStore);
			assembly = Assembly.Load(rawAssembly, rawSymbolStore);
			AssemblyImage ai = new AssemblyImage(assembly, fileName, true);
			return ai;
		}
		
		public string Description
		{
			get { return description; }
		}
		
		public bool IsCurrentDomainAssembly
		{
			get { return rawAssembly == null; }
		}
		
		public static string CurrentDomainAssemblyHash
		{
			get
			{
				return new AssemblyImage().GetAssemblyHashString();
			}
		}

		public static bool IgnoreAssembly(string shortName)
		{
			for(int i = 0; i < IgnoreReferencedAssemblies.Length; i++)
			{
				if(IgnoreReferencedAssemblies[i] == shortName)
				{
					return true;
				}
			}
			return false;
		}
		
		void LoadDataFromFile(string assemblyFileName)
		{
			Debugger.Event("LoadDataFromFile " + assemblyFileName);
			description = assemblyFileName;
			LoadFromFile(assemblyFileName, out rawAssembly, out rawSymbolStore);
		}
		
		/// <summary>
		/// Collect information about referenced assemblies and address them
		/// by file names in our directory.
		/// </summary>
		void CollectReferencedAssemblies(Assembly assembly)
		{
			if(location == null)
			{
				throw new Exception("No location.");
			}
			
			string directory = Path.GetDirectoryName(location);
			
			ArrayList referenced = new ArrayList();

			AssemblyName[] refAssemblies = assembly.GetReferencedAssemblies();
            foreach(AssemblyName refAssembly in refAssemblies)
            {
				// ignore assemblies?
				if(IgnoreAssembly(refAssembly.Name))
				{
					Debugger.Event("Referenced assembly SKIPPED (ignored): " + refAssembly.Name);
					continue;
				}
				
				// try to find corresponding assembly
				string refLocation;
				if(File.Exists(refAssembly.Name + ".dll"))
				{
					refLocation = refAssembly.Name + ".dll";
				}
				else
				{
					refLocation = Path.Combine(directory, refAssembly.Name + ".dll");
				}
				
				if(File.Exists(refLocation))
				{
					AssemblyImage ai = new AssemblyImage(refLocation);
					referenced.Add(ai);
					Debugger.Event("Referenced assembly ADDED: " + refAssembly.Name);
				}
				else
				{
					Debugger.Event("Referenced assembly SKIPPED (unknown): " + refAssembly.Name);
				}
            }
            
            referencedAssemblies = referenced.ToArray(typeof(AssemblyImage)) as AssemblyImage[];
		}
		
		public byte[] GetAssemblyHash()
		{
			if(IsCurrentDomainAssembly)
			{
				return new byte[32];
			}
			else
			{
				MD5 md5 = MD5.Create();
				byte[] hash = md5.ComputeHash(rawAssembly);
				return hash;
			}
		}
		
		public string GetAssemblyHashString()
		{
			byte[] hash = GetAssemblyHash();

			// transform byte array to hex string
			StringBuilder sb = new StringBuilder();
			for(int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
