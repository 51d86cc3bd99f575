/*
 * Extension methods add input parameters to an ADO.NET command and read a connection password as
 * plain text. The typed overload first calls the untyped one, then overwrites the DbType that was
 * set from the value.
 */
using System;
using System.Data;
using GalvoMex;

namespace ELROVAN
{
    namespace DataAccess
    {
        public static class DbExtensionMethods
        {
            public static IDbDataParameter AddParameterWithValue(this IDbCommand command, string name, System.Data.DbType dataType, object value)
            {
                IDbDataParameter param = command.AddParameterWithValue(name, value);
                // Set after the value, so this type replaces whatever the provider inferred from
                // the value.
                param.DbType = dataType;
                return param;
            }

            public static IDbDataParameter AddParameterWithValue(this IDbCommand command, string name, object value)
            {
                IDbDataParameter param = command.CreateParameter();

                // Enum values are unboxed to int, so the parameter holds a number instead of the
                // enum object.
                if (value is System.Enum)
                {
                    value = (int)value;
                }


                param.ParameterName = name;
                param.Value = value;
                param.Direction = ParameterDirection.Input;
                command.Parameters.Add(param);

                return param;
            }
        }

        internal static class Bla
        {
            public static string GetPassword(this IConnectionSettings connectionSettings)
            {
                // A null Password gives an empty string rather than null, so callers can use the
                // result without a null check.
                if (connectionSettings.Password != null)
                {
                    return StringExtensionMethods.ToNormalString(connectionSettings.Password);
                }

                return string.Empty;
            }
        }
    }
}
