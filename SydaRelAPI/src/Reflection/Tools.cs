/*
 * Reflection helpers that search the loaded assemblies for a type by name, list a type's
 * interfaces and base classes, and build a text listing of assemblies with their versions and file
 * times.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Collections;

namespace SydaRel.API.Reflection
{
    public class Tools
    {
        /// <summary>
        /// Возвращает тип исполняемого файла по его имени
        /// </summary>
        /// <param name="fullTypeName">POCO.NameSpace.className</param>
        public static Type FindType(String fullTypeName)
        {
            // Assemblies are searched in the order the AppDomain lists them, and the first one
            // that knows the name wins. The result is null when no loaded assembly defines the
            // type.
            if (fullTypeName == null) throw new ArgumentNullException("fullTypeName");
            // Вычисляем тип и возвращаем его
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = asm.GetType(fullTypeName);
                if (type != null) return type;
            }
            return null;
        }
        public static Type FindType(SydaRel.API.ClassManagement.RuntimeTypeDescription type)
        {
            if (type == null) throw new ArgumentNullException("type");
            // The lookup uses only the description's FullName.
            return FindType(type.FullName);
        }

        /// <summary>
        /// Adds interfaces depth-first, each followed by the interfaces it extends. One already in
        /// the list is reported through Debugger.Event and not expanded again.
        /// </summary>
        private static void AddNestedInterfaces(ArrayList currentList, Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            foreach (Type t in type.GetInterfaces())
            {
                //2004.12.12 t.BaseType не содержит интерфейсов - при ошибке в этом датчик вызывает StackOverflow
                if (currentList.Contains(t))
                {
                    Debugger.Event("WARNING: Interface superinheritance: {0}", t);
                    continue;
                }
                currentList.Add(t);
                AddNestedInterfaces(currentList, t);
            }
        }
        public static Type[] DiscoverInterfaces(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            ArrayList intfList = new ArrayList();
            // Walks from the type itself up through each base class, so the type's own interfaces
            // come first in the result.
            for (Type ancestor = type; ancestor != null; ancestor = ancestor.BaseType)
                AddNestedInterfaces(intfList, ancestor);
            return intfList.ToArray(typeof(Type)) as Type[];
        }

        public static Type[] DiscoverBaseTypes(Type type)
        {
            if (type == null) throw new ArgumentNullException("type");
            ArrayList baseTypes = new ArrayList();
            // Nearest base first, leaving out the type itself and object. For a class C deriving
            // from B, which derives from A, the result is [B, A].
            for (Type ancestor = type.BaseType; ancestor != null && ancestor != typeof(object); ancestor = ancestor.BaseType)
                baseTypes.Add(ancestor);
            return baseTypes.ToArray(typeof(Type)) as Type[];
        }

        public static string DescribeAssemblies(Assembly[] appAssembly)
        {
            StringBuilder description = new StringBuilder();

            ArrayList assemblyDescList = new ArrayList();
            foreach (Assembly asm in appAssembly)
            {
                DateTime ftime = DateTime.MinValue;
                // A dynamic assembly has no files.
                FileStream[] s = asm.IsDynamic ? new FileStream[0] : asm.GetFiles();
                foreach (FileStream fs in s)
                {
                    string fname = fs.Name;
                    fs.Close();
                    try
                    {
                        DateTime fileTime = System.IO.File.GetLastWriteTime(fname);
                        if (fileTime > ftime)
                        {
                            ftime = fileTime;
                        }
                    }
                    catch { }
                }
                // One line per assembly: name, two spaces, version, then a comma and the latest
                // last-write time among its files.
                assemblyDescList.Add(String.Format("{0}  {1}{2}\r\n", asm.GetName().Name, asm.GetName().Version.ToString(), (ftime == DateTime.MinValue) ? "" : ",  " + ftime.ToString()));
            }
            // Sorting the lines as strings orders them by assembly name. The trailing line break
            // of the last line is trimmed on return.
            assemblyDescList.Sort();
            foreach (string s in assemblyDescList)
            {
                description.Append(s);
            }
            return description.ToString().TrimEnd('\r', '\n');
        }
    }
}
