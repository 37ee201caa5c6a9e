/*
 * Reflection helpers. One method compiles C# source text into a DLL with the CodeDOM C# compiler
 * and returns the compiled assembly. The other two look up a field or property by name on an
 * object's runtime type, returning null when the object or name is null.
 */
using System.CodeDom.Compiler;
using System.Reflection;
using Microsoft.CSharp;

namespace TaldeRa.BaseCommon
{
    public class ObjReflection
    {
        /// <summary>
        /// 动态编译C#代码,并返回程序集
        /// </summary>
        /// <param name="dllname">输出程序集名 例"MyClass"</param>
        /// <param name="str">源代码内容</param>
        /// <returns>程序集</returns>
        public static Assembly NewAssembly(string dllname, string str)
        {
            //得到c#编译器实例
            CSharpCodeProvider objCodeCompiler = new CSharpCodeProvider();
            //确定编译器选项
            CompilerParameters objCompilerParameters = new CompilerParameters();
            //添加引入的dll
            objCompilerParameters.ReferencedAssemblies.Add("System.dll"); //添加dll
            objCompilerParameters.ReferencedAssemblies.Add("System.Data.dll");//添加dll
            objCompilerParameters.ReferencedAssemblies.Add("System.Xml.dll");//添加dll
            // The assembly is written to dllname plus .dll, a relative path resolved against the
            // process's current directory. Only System, System.Data and System.Xml are referenced,
            // so the source can use nothing beyond those and the core library.
            objCompilerParameters.GenerateExecutable = false; //不生成可执行文件
            objCompilerParameters.GenerateInMemory = false; //编译到文件而不是内存
            objCompilerParameters.OutputAssembly = dllname + ".dll"; //设置输出文件
            //编译源代码
            CompilerResults cr = objCodeCompiler.CompileAssemblyFromSource
            (
                objCompilerParameters,
                str
            );
            //查询程序集
            Assembly objAssembly = cr.CompiledAssembly;
            return objAssembly;
        }
        /// <summary>
        /// 反射 字段属性
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="name">字段属性名</param>
        /// <returns>字段信息</returns>
        public static FieldInfo GetFieldInfo(object obj, string name)
        {
            if ((obj != null) && (name != null))
            {
                // GetField with only a name finds public instance or static fields, matched
                // case-sensitively; a non-public or absent field gives null.
                FieldInfo fi = obj.GetType().GetField(name);
                //返回字段信息
                return fi;
            }
            else
                return null;
        }

        /// <summary>
        /// 反射 获取属性
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="name">属性名</param>
        /// <returns>属性信息</returns>
        public static PropertyInfo GetPropertyInfo(object obj, string name)
        {
            if ((obj != null) && (name != null))
            {
                // GetProperty with only a name matches public properties and throws
                // AmbiguousMatchException when more than one property has that name.
                PropertyInfo pi = obj.GetType().GetProperty(name);
                //返回属性信息
                return pi;
            }
            else
                return null;
        }
    }
}
