/*
 * Uses reflection over the assemblies loaded in the current AppDomain to find which classes are
 * marked as tested, which are marked as not needing tests, and which carry neither mark. Static
 * lists of name prefixes and base types, seeded in the static constructor and editable through the
 * Add and Remove methods, filter assemblies and types before the attribute checks. PublicOnly can
 * further limit the scan to public types. The filters are read at query time, so each change
 * affects every later query.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Cylevo.InterMap.Managers
{
    public static class UnitTestingManager
    {
        /// <summary>
        /// False unless set, so by default non-public types are scanned too.
        /// </summary>
        static bool publicOnly;

        static List<string> skipTypesStartsWith;
        static List<string> skipAssembliesStartsWith;
        static List<Type> skipTypesDerivedFrom;

        #region Properties
        /// <summary>
        /// These properties return ToArray copies, so changing a returned array leaves the filter
        /// lists unchanged; the Add and Remove methods are the way to edit them.
        /// </summary>
        public static string[] SkipTypesStartsWith
        {
            get { return skipTypesStartsWith.ToArray(); }
        }

        public static string[] SkipAssembliesStartsWith
        {
            get { return skipAssembliesStartsWith.ToArray(); }
        }

        public static Type[] SkipTypesDerivedFrom
        {
            get { return skipTypesDerivedFrom.ToArray(); }
        }

        /// <summary>
        /// Выбирать только публичные типы.
        /// </summary>
        public static bool PublicOnly
        {
            get { return publicOnly; }
            set { publicOnly = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Seeds the prefix filters so framework types and assemblies are left out. Type names are
        /// matched with a trailing dot ("System."), assembly full names without one, so "System"
        /// also excludes "System.Core" and any other assembly whose full name begins with those
        /// letters.
        /// </summary>
        static UnitTestingManager()
        {
            skipTypesStartsWith = new List<string>();
            AddSkipTypeStart("System.");
            AddSkipTypeStart("Microsoft.");

            skipAssembliesStartsWith = new List<string>();
            AddSkipAssemblyStart("System");
            AddSkipAssemblyStart("Microsoft");
            AddSkipAssemblyStart("mscorlib");

            skipTypesDerivedFrom = new List<Type>();
        }
        #endregion

        #region HelpMethods
        /// <summary>
        /// Looks up the attribute with inherit set to true, so a class derived from a marked class
        /// counts as marked too; because the attribute does not allow multiple uses, the array
        /// holds at most one entry.
        /// </summary>
        static bool HasTest(Type type)
        {
            HasTestAttribute[] attributes =
                (HasTestAttribute[])type.GetCustomAttributes(typeof(HasTestAttribute), true);

            return attributes.Length == 1;
        }

        static bool TestNotRequired(Type type)
        {
            TestNotRequiredAttribute[] attributes =
                (TestNotRequiredAttribute[])type.GetCustomAttributes(typeof(TestNotRequiredAttribute), true);

            return attributes.Length == 1;
        }

        /// <summary>
        /// A type is skipped when its full name starts with any listed prefix or when it is,
        /// derives from or implements any listed type. IsAssignableFrom is true for the type
        /// itself, so adding X skips X as well as its subclasses.
        /// </summary>
        static bool SkipType(Type type)
        {
            foreach (string currSkipType in skipTypesStartsWith)
            {
                if (type.FullName.StartsWith(currSkipType))
                    return true;
            }

            foreach (Type currSkipType in skipTypesDerivedFrom)
            {
                if (currSkipType.IsAssignableFrom(type))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Matches against Assembly.FullName, which begins with the simple name, so a prefix such
        /// as "mscorlib" drops that assembly whatever its version.
        /// </summary>
        static bool SkipAssembly(Assembly assembly)
        {
            foreach (string currSkipAssembly in skipAssembliesStartsWith)
            {
                if (assembly.FullName.StartsWith(currSkipAssembly))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Filters in this order: the manager and its two attribute classes, then non-public types
        /// when PublicOnly is set, then interfaces and enums, then the skip lists. Every query
        /// below works from this filtered set.
        /// </summary>
        static Type[] GetTypes(Assembly assembly)
        {
            var list = new List<Type>();
            foreach (Type currType in assembly.GetTypes())
            {
                if (currType == typeof(UnitTestingManager) ||
                    currType == typeof(HasTestAttribute) ||
                    currType == typeof(TestNotRequiredAttribute))
                    continue;

                if (publicOnly && !currType.IsPublic)
                    continue;

                if (currType.IsInterface || currType.IsEnum)
                    continue;

                if (SkipType(currType))
                    continue;

                list.Add(currType);
            }
            return list.ToArray();
        }

        static Assembly[] GetAssemblies()
        {
            List<Assembly> list = new List<Assembly>();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly currAssembly in assemblies)
            {
                if (SkipAssembly(currAssembly))
                    continue;

                list.Add(currAssembly);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Keeps only the methods among the public members that Type.GetMembers returns, leaving
        /// out properties, fields and events.
        /// </summary>
        static MemberInfo[] GetMembers(Type type)
        {
            var list = new List<MemberInfo>();
            foreach (MemberInfo currMember in type.GetMembers())
            {
                if (currMember is MethodInfo)
                    list.Add(currMember);
            }

            return list.ToArray();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Add methods ignore duplicates and Remove methods ignore absent entries, so calling
        /// either one twice has the same effect as calling it once.
        /// </summary>
        public static void AddSkipTypeDerivedFrom(Type type)
        {
            if (!skipTypesDerivedFrom.Contains(type))
                skipTypesDerivedFrom.Add(type);
        }

        public static void RemoveSkipTypeDerivedFrom(Type type)
        {
            if (skipTypesDerivedFrom.Contains(type))
                skipTypesDerivedFrom.Remove(type);
        }

        public static void AddSkipAssemblyStart(string start)
        {
            if (!skipAssembliesStartsWith.Contains(start))
                skipAssembliesStartsWith.Add(start);
        }

        public static void RemoveSkipAssemblyStart(string start)
        {
            if (skipAssembliesStartsWith.Contains(start))
                skipAssembliesStartsWith.Remove(start);
        }

        public static void AddSkipTypeStart(string start)
        {
            if (!skipTypesStartsWith.Contains(start))
                skipTypesStartsWith.Add(start);
        }

        public static void RemoveSkipTypeStart(string start)
        {
            if (skipTypesStartsWith.Contains(start))
                skipTypesStartsWith.Remove(start);
        }

        /// <summary>
        /// The overloads without an assembly argument concatenate these per-assembly results over
        /// every loaded assembly that is not skipped.
        /// </summary>
        public static Type[] GetHasTestTypes(Assembly assembly)
        {
            List<Type> list = new List<Type>();
            foreach (Type currType in GetTypes(assembly))
            {
                if (HasTest(currType))
                    list.Add(currType);
            }
            return list.ToArray();
        }

        public static Type[] GetHasTestTypes()
        {
            List<Type> list = new List<Type>();
            foreach (Assembly currAssembly in GetAssemblies())
            {
                list.AddRange(
                    GetHasTestTypes(currAssembly));
            }
            return list.ToArray();
        }

        public static Type[] GetNoTestedTypes(Assembly assembly)
        {
            List<Type> list = new List<Type>();
            foreach (Type currType in GetTypes(assembly))
            {
                // Untested means neither attribute is present; a type carrying both appears in the
                // tested and not-required results but not here.
                if (!HasTest(currType) && !TestNotRequired(currType))
                    list.Add(currType);
            }
            return list.ToArray();
        }

        public static Type[] GetNoTestedTypes()
        {
            List<Type> list = new List<Type>();
            foreach (Assembly currAssembly in GetAssemblies())
            {
                list.AddRange(
                    GetNoTestedTypes(currAssembly));
            }
            return list.ToArray();
        }

        public static Type[] GetTestNotRequiredTypes(Assembly assembly)
        {
            List<Type> list = new List<Type>();
            foreach (Type currType in GetTypes(assembly))
            {
                if (TestNotRequired(currType))
                    list.Add(currType);
            }
            return list.ToArray();
        }

        public static Type[] GetTestNotRequiredTypes()
        {
            List<Type> list = new List<Type>();
            foreach (Assembly currAssembly in GetAssemblies())
            {
                list.AddRange(
                    GetTestNotRequiredTypes(currAssembly));
            }
            return list.ToArray();
        }
        #endregion
    }

    /// <summary>
    /// <para xml:lang="ru">Не удаляй, глупенький!: если есть этот атрибут, то класс протестирован</para>
    /// <para xml:lang="en">Do not delete, silly: if there is this attribute, then the class is tested</para>
    /// </summary>
    public class HasTestAttribute : Attribute
    {
    }

    /// <summary>
    /// <para xml:lang="ru">Не удаляй, глупенький!: если есть этот атрибут, то класс не нужно тестировать</para>
    /// <para xml:lang="en">Do not delete, silly: if you have this attribute, then the class does not need to be tested</para>
    /// </summary>
    public class TestNotRequiredAttribute : Attribute
    {
    }
}
