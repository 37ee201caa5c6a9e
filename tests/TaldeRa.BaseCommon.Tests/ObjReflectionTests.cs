/*
 * Checks ObjReflection's compiling of C# source at run time and its lookup of public fields and
 * properties by name.
 */
using System;
using Xunit;

namespace TaldeRa.BaseCommon.Tests
{
    public class ObjReflectionTests
    {
        public class Sample
        {
            public int Count = 3;
            public string Name { get; set; } = "x";
        }

        [Fact]
        public void NewAssembly_CompilesSourceWithTwoClasses_AndItRuns()
        {
            // A fresh GUID gives each run its own assembly name.
            string name = "Dyn" + Guid.NewGuid().ToString("N");
            // Calc calls Helper, so running it shows two classes from one source compiled into one
            // assembly: Run(10) = 10 × 2 + 1 = 21.
            string source = "namespace Dyn { public class Helper { public int Twice(int v) { return v * 2; } } "
                + "public class Calc { public int Run(int v) { return new Helper().Twice(v) + 1; } } }";

            var assembly = ObjReflection.NewAssembly(name, source);

            object calc = Activator.CreateInstance(assembly.GetType("Dyn.Calc"));
            Assert.Equal(21, calc.GetType().GetMethod("Run").Invoke(calc, new object[] { 10 }));
        }

        [Fact]
        public void GetFieldInfoAndPropertyInfo_FindPublicMembers_NullForNullObjectOrName()
        {
            var sample = new Sample();

            Assert.Equal(3, ObjReflection.GetFieldInfo(sample, "Count").GetValue(sample));
            Assert.Equal("x", ObjReflection.GetPropertyInfo(sample, "Name").GetValue(sample, null));
            // A null object or a null member name gives null rather than an exception.
            Assert.Null(ObjReflection.GetFieldInfo(null, "Count"));
            Assert.Null(ObjReflection.GetPropertyInfo(sample, null));
        }
    }
}
