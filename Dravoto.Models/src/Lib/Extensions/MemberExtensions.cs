using System;
using System.Reflection;

namespace Dravoto.Models.Lib.Extensions
{
    /// <summary>
    /// Evaluates a member path relative to an object, written a.b or a.b().c.d(), for the
    /// Lexicon's templates.
    /// </summary>
    public static class MemberExtensions
    {
        /// <summary>
        /// Null when a member is missing, a link in the path is null, or a getter throws.
        /// </summary>
        public static object MemberValue(this object context, string memberPath)
        {
            if (context == null || string.IsNullOrEmpty(memberPath))
            {
                return null;
            }
            object value = context;
            try
            {
                foreach (var segment in memberPath.Split('.'))
                {
                    if (value == null)
                    {
                        return null;
                    }
                    var type = value.GetType();
                    var name = segment.Trim();
                    if (name.EndsWith("()"))
                    {
                        var method = type.GetMethod(name.Substring(0, name.Length - 2), BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, Type.EmptyTypes, null);
                        if (method == null)
                        {
                            return null;
                        }
                        value = method.Invoke(method.IsStatic ? null : value, null);
                        continue;
                    }
                    var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                    if (property != null && property.GetIndexParameters().Length == 0)
                    {
                        value = property.GetValue(property.GetGetMethod().IsStatic ? null : value);
                        continue;
                    }
                    var field = type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
                    if (field == null)
                    {
                        return null;
                    }
                    value = field.GetValue(field.IsStatic ? null : value);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// "" for a null value; otherwise the value formatted with the composite format, e.g.
        /// "({0})" or "{0:yyyy}", or its ToString() when there is no format.
        /// </summary>
        public static string FormattedMemberValue(this object context, string memberPath, string format)
        {
            var value = context.MemberValue(memberPath);
            if (value == null)
            {
                return "";
            }
            return string.IsNullOrEmpty(format) ? value.ToString() : string.Format(format, value);
        }
    }
}
