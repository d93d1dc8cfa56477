// Stand-in for the Boo and UnityScript runtime helpers that decompiled UnityScript calls:
// coercion, boxed equality and arithmetic, and a list enumerator that can write back.
using System;
using System.Collections;

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static object Coerce(object value, Type toType) =>
            value == null || toType.IsInstanceOfType(value) ? value : Convert.ChangeType(value, toType);

        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (lhs == null || rhs == null)
                return lhs == rhs;
            if (IsNumber(lhs) && IsNumber(rhs))
                return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
            return lhs.Equals(rhs);
        }

        public static int UnboxInt32(object value) => value is int i ? i : Convert.ToInt32(value);

        public static object InvokeBinaryOperator(string operatorName, object lhs, object rhs)
        {
            // Only subtraction of two numbers works here. Any other operator or operand type
            // throws NotSupportedException, whereas the Boo runtime resolves operators in general.
            if (operatorName != "op_Subtraction" || !IsNumber(lhs) || !IsNumber(rhs))
                throw new NotSupportedException(operatorName + " on " + lhs?.GetType() + " and " + rhs?.GetType());
            if (lhs is int a && rhs is int b)
                return a - b;
            return Convert.ToDouble(lhs) - Convert.ToDouble(rhs);
        }

        static bool IsNumber(object o) => o is int || o is long || o is short || o is byte || o is float || o is double || o is decimal;
    }
}

namespace UnityScript.Lang
{
    public static class UnityRuntimeServices
    {
        public static IEnumerator GetEnumerator(object obj) =>
            obj is IList list ? new ListEnumerator(list) : ((IEnumerable)obj).GetEnumerator();

        // Writes the value back to the list at the enumerator's place.
        public static void Update(IEnumerator e, object newValue)
        {
            if (e is ListEnumerator le)
                le.list[le.index] = newValue;
        }

        class ListEnumerator : IEnumerator
        {
            internal readonly IList list;
            internal int index = -1;

            internal ListEnumerator(IList list)
            {
                this.list = list;
            }

            public object Current => list[index];
            public bool MoveNext() => ++index < list.Count;
            public void Reset() => index = -1;
        }
    }
}
