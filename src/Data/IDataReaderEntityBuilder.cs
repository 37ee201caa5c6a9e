/*
 * Builds with Reflection.Emit a compiled delegate that turns the current record of a data reader
 * into a new entity. It copies each non-null column into the public settable property of the same
 * name. CreateBuilderByProPerty emits the method once from the reader's column list, and Build
 * runs it per record. ReaderToEntity builds from the open reader's schema, calls Build for each
 * row read and then closes the reader.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;

namespace TaldeRa.BaseCommon.Data
{
    /// <summary>
    /// 应用Emit技术生成IDataReader对象映射的实体类型
    /// </summary>
    /// <typeparam name="Entity">实体类型</typeparam>
    public class IDataReaderEntityBuilder<Entity>
    {
        /// <summary>
        /// MethodInfos cached once per Entity type for use in the emitted code; get_Item(int) is
        /// the record's int indexer and returns the column value as object.
        /// </summary>
        private static readonly MethodInfo getValueMethod = typeof(IDataRecord).GetMethod("get_Item", new Type[] { typeof(int) });
        private static readonly MethodInfo isDBNullMethod = typeof(IDataRecord).GetMethod("IsDBNull", new Type[] { typeof(int) });
        private static readonly MethodInfo getTypeFromHandleMethod = typeof(Type).GetMethod("GetTypeFromHandle");
        private static readonly MethodInfo changeTypeMethod = typeof(Convert).GetMethod("ChangeType", new Type[] { typeof(object), typeof(Type) });
        /// <summary>
        /// Signature of the emitted method; handler holds the compiled delegate and is set only by
        /// CreateBuilderByProPerty.
        /// </summary>
        private delegate Entity Load(IDataRecord dataRecord);
        private Load handler;

        /// <summary>
        /// Private, so every instance comes from CreateBuilderByProPerty with handler already set
        /// before Build can be called.
        /// </summary>
        private IDataReaderEntityBuilder()
        {
        }

        /// <summary>
        /// 和对象属性类型相同
        /// </summary>
        /// <param name="dataRecord"></param>
        /// <returns></returns>
        public Entity Build(IDataRecord dataRecord)
        {
            return handler(dataRecord);
        }
        public static IDataReaderEntityBuilder<Entity> CreateBuilderByProPerty(IDataRecord dataRecord)
        {
            IDataReaderEntityBuilder<Entity> dynamicBuilder = new IDataReaderEntityBuilder<Entity>();
            // The method is owned by Entity, with JIT visibility checks skipped.
            DynamicMethod dynamicMethod = new DynamicMethod("DynamicCreateEntityByProPerty", typeof(Entity), new Type[] { typeof(IDataRecord) }, typeof(Entity), true);
            ILGenerator generator = dynamicMethod.GetILGenerator();
            LocalBuilder result = generator.DeclareLocal(typeof(Entity));
            // Entity needs a public parameterless constructor; GetConstructor returns null
            // otherwise and this Emit call throws.
            generator.Emit(OpCodes.Newobj, typeof(Entity).GetConstructor(Type.EmptyTypes));
            generator.Emit(OpCodes.Stloc, result);
            for (int i = 0; i < dataRecord.FieldCount; i++)
            {
                // The lookup by column name is case-sensitive, and only properties with a public
                // setter are mapped.
                PropertyInfo propertyInfo = typeof(Entity).GetProperty(dataRecord.GetName(i));
                Label endIfLabel = generator.DefineLabel();
                if (propertyInfo != null && propertyInfo.GetSetMethod() != null)
                {
                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Ldc_I4, i);
                    generator.Emit(OpCodes.Callvirt, isDBNullMethod);
                    // A DBNull column jumps past the assignment, leaving the property at its
                    // constructed value.
                    generator.Emit(OpCodes.Brtrue, endIfLabel);
                    generator.Emit(OpCodes.Ldloc, result);
                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Ldc_I4, i);
                    generator.Emit(OpCodes.Callvirt, getValueMethod);
                    // A column of another type than the property's (or its nullable's) underlying
                    // type is converted with Convert.ChangeType before the unbox to the property type.
                    Type propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                    // Enum properties skip the conversion, and the boxed column value is unboxed
                    // straight to the property type.
                    if (propertyType != dataRecord.GetFieldType(i) && !propertyType.IsEnum)
                    {
                        generator.Emit(OpCodes.Ldtoken, propertyType);
                        generator.Emit(OpCodes.Call, getTypeFromHandleMethod);
                        generator.Emit(OpCodes.Call, changeTypeMethod);
                    }
                    // For a reference-type property Unbox_Any acts as a cast.
                    generator.Emit(OpCodes.Unbox_Any, propertyInfo.PropertyType);
                    generator.Emit(OpCodes.Callvirt, propertyInfo.GetSetMethod());
                    generator.MarkLabel(endIfLabel);
                }
            }
            generator.Emit(OpCodes.Ldloc, result);
            generator.Emit(OpCodes.Ret);
            dynamicBuilder.handler = (Load)dynamicMethod.CreateDelegate(typeof(Load));
            return dynamicBuilder;
        }


        /// <summary>
        /// Reader对象映射实体对象
        /// </summary>
        /// <typeparam name="T0"></typeparam>
        /// <param name="reader"></param>
        /// <returns></returns>
        public static List<T0> ReaderToEntity<T0>(IDataReader reader)
        {
            List<T0> retList = new List<T0>();
            try {
                if (reader != null && reader.IsClosed == false) {
                    // The mapping is fixed from the reader's columns before the first Read, then
                    // reused for every row.
                    IDataReaderEntityBuilder<T0> eblist = IDataReaderEntityBuilder<T0>.CreateBuilderByProPerty(reader);
                    while (reader.Read()) {
                        T0 t = eblist.Build(reader);
                        retList.Add(t);
                    }
                }
            } catch (Exception) {
                throw;
            } finally {
                // The reader is closed in every case, including when mapping throws.
                if (reader != null && !reader.IsClosed) reader.Close();
            }
            return retList;
        }
    }
}
