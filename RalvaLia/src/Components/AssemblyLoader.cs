using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace Dratefen.Components
{
	/// <summary>
	/// Finds the plug-in types in the assemblies of a folder: the public classes that can be
	/// created, derived (at any depth) from a class named BaseClass and, when Interface is set,
	/// implementing an interface of that name. PathMask is the file pattern (empty: every .dll and
	/// .exe); DLLNameFilter, when set, is a text the file name must contain. An assembly the
	/// program already holds is used as it is, so its types stay the types the program knows.
	/// </summary>
	public partial class AssemblyLoader : Component
	{
		public AssemblyLoader()
		{
		}

		public AssemblyLoader(IContainer container)
		{
			container.Add(this);
		}

		public string Path { get; set; }
		public string BaseClass { get; set; }
		public string Interface { get; set; }
		public string DLLNameFilter { get; set; }
		public string PathMask { get; set; }

		public IEnumerable<Type> Types
		{
			get
			{
				List<Type> types = new List<Type>();
				if (string.IsNullOrEmpty(Path) || !Directory.Exists(Path))
					return types;
				List<string> files = new List<string>();
				if (string.IsNullOrEmpty(PathMask))
				{
					files.AddRange(Directory.GetFiles(Path, "*.dll"));
					files.AddRange(Directory.GetFiles(Path, "*.exe"));
				}
				else
					files.AddRange(Directory.GetFiles(Path, PathMask));
				files.Sort(StringComparer.OrdinalIgnoreCase);
				foreach (string file in files)
				{
					if (!string.IsNullOrEmpty(DLLNameFilter) && System.IO.Path.GetFileName(file).IndexOf(DLLNameFilter, StringComparison.OrdinalIgnoreCase) < 0)
						continue;
					Assembly assembly = Load(file);
					if (assembly != null)
						foreach (Type type in TypesOf(assembly))
							if (Matches(type))
								types.Add(type);
				}
				return types;
			}
		}

		public object CreateInstance(Type type)
		{
			return Activator.CreateInstance(type);
		}

		/// <summary>
		/// The assembly of the file, the one already loaded when the program holds it; null when
		/// the file is no assembly the program can load.
		/// </summary>
		public static Assembly Load(string file)
		{
			try
			{
				AssemblyName name = AssemblyName.GetAssemblyName(file);
				foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
					if (loaded.FullName == name.FullName)
						return loaded;
				return Assembly.LoadFrom(file);
			}
			catch (BadImageFormatException)
			{
				return null;
			}
			catch (FileLoadException)
			{
				return null;
			}
		}

		private static IEnumerable<Type> TypesOf(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return Array.FindAll(ex.Types, t => t != null);
			}
		}

		private bool Matches(Type type)
		{
			if (!type.IsClass || !type.IsPublic || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
				return false;
			if (!string.IsNullOrEmpty(Interface) && type.GetInterface(Interface) == null)
				return false;
			for (Type t = type.BaseType; t != null; t = t.BaseType)
				if (t.Name == BaseClass)
					return true;
			return false;
		}
	}
}
