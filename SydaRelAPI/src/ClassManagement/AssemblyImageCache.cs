using System;
using System.Reflection;
using System.Collections;
using System.Reflection.Emit;

using SydaRel.API;
using SydaRel.API.Data.Serialization;

namespace SydaRel.API.ClassManagement
{
	/// <summary>
	/// Provides assembly handling and caching for a single AppDomain.
	/// </summary>
	public class AssemblyImageCache
	{
		static Hashtable cache = new Hashtable();
		static Hashtable activated = new Hashtable();
			
		static AssemblyImageCache()
		{
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
		}

		static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			Debugger.Event("Unresolved assembly: " + args.Name);
			
			// under the lock that guards activation, so the table does not change while it is read
			lock(typeof(AssemblyImageCache))
			{
				// analyze if we can resolve assembly from cache

				foreach(Assembly a in activated.Values)
				{
					if(a.FullName == args.Name)
					{
						Debugger.Event("Resolved from cache, version is exact");
						return a;
					}
				}

				Debugger.Event("No exact match, searching version-independent");
			
				int spaceIndex = args.Name.IndexOf(" ");
				string asName = spaceIndex < 0 ? args.Name + ", " : args.Name.Substring(0, spaceIndex + 1);
				foreach(Assembly a in activated.Values)
				{
					if(a.FullName.StartsWith(asName))
					{
						Debugger.Event("Resolved from cache, version is NOT exact");
						return a;
					}
				}
			}

			Debugger.Event("No match");
			
			return null;
		}

		static Assembly ActivateAssembly(AssemblyImage image)
		{
			return Assembly.Load(image.rawAssembly, image.rawSymbolStore);
		}

		/// <summary>
		/// Get assembly with given hash. If hash is known, but not activated, activate and return.
		/// Return null if hash is unknown.
		/// </summary>
		/// <param name="hash"></param>
		/// <returns></returns>
		public static Assembly GetAssemblyByHash(string hash)
		{
            lock(typeof(AssemblyImageCache))
            {
				if(hash == AssemblyImage.CurrentDomainAssembly.GetAssemblyHashString())
				{
					throw new InvalidOperationException("Assembly hash points to CurrentDomainAssembly.");
				}
	            
				// already activated?
				object ass = activated[hash];
				if(ass == null)
				{
					// activate from cache?
		            object cachedAssemblyImage = cache[hash];
		            if(cachedAssemblyImage == null)
		            {
		            	// known only by hash, do nothing.
		            	return null;
		            }
		            else // assembly known by path (?not activated)
		            {
			            // activate primary assembly
			            AssemblyImage ai = cachedAssemblyImage as AssemblyImage;
			            Assembly activatedAssembly = ActivateAssembly(ai);
			            Debugger.Event("Primary assembly activated: {0} [{1}]", ai.Description, hash);
			            activated[hash] = activatedAssembly;
			            
			            // activate referred assemblies
			            foreach(AssemblyImage referred in ai.referencedAssemblies)
			            {
			            	string refHash = referred.GetAssemblyHashString();
			            	if(!activated.Contains(refHash))
			            	{
			            		activated[refHash] = ActivateAssembly(referred);
			            		Debugger.Event("Referenced assembly activated: {0} [{1}]", referred.Description, refHash);
			            	}
			            	else
			            	{
			            		Debugger.Event("Referenced assembly resolved: {0} [{1}]", referred.Description, refHash);
			            	}
			            }
			            
			            return activatedAssembly;
		            }
				}
				else
				{
					Assembly resolved = ass as Assembly;
					Debugger.Event("Primary assembly resolved: {0} [{1}]", resolved.FullName, hash);
					return resolved;
				}
            }
		}
		
		public static void StoreAssemblyImage(AssemblyImage assembly)
		{
			lock(typeof(AssemblyImageCache))
			{
                if(assembly.IsCurrentDomainAssembly)
                {
                	throw new InvalidOperationException("Cannot store CurrentDomainAssembly.");
                }
                
                string hash = assembly.GetAssemblyHashString();
				if(!cache.Contains(hash))
				{
					cache[hash] = assembly;
					Debugger.Event("Stored in AssemblyImage cache: " + assembly.Description);
				}
			}
		}
	}
}
