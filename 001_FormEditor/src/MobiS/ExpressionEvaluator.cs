/*
 * Builds a value by joining the text of each operand. Evaluate walks the string once with a
 * position index, alternating an operand with a '+': an operand is either a quoted literal or a
 * variable name looked up in the table that SetVariable fills. The joined text is then converted
 * to T.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MobiS
{
    /// <summary>
    /// Evaluates an expression of variable names (such as Client.Name) and double-quoted string
    /// literals joined by '+'. A name that was never set, or text that is not such an expression,
    /// throws.
    /// </summary>
    public class ExpressionEvaluator<T>
    {
        private Dictionary<string, T> Variables = new Dictionary<string, T>();

        public void SetVariable(string Name, T Value)
        {
            // Setting a name again replaces its earlier value.
            Variables[Name] = Value;
        }

        public T Evaluate(string Expression)
        {
            StringBuilder Result = new StringBuilder();
            int Pos = 0;
            while (true)
            {
                SkipSpaces(Expression, ref Pos);
                // Covers an empty or blank expression and a trailing '+', both reported as a
                // missing value.
                if (Pos >= Expression.Length)
                    throw new FormatException("Ожидается значение в позиции " + Pos);

                if (Expression[Pos] == '"')
                {
                    // Literals have no escape, so the first following quote ends one: "a" + "b"
                    // yields ab.
                    int End = Expression.IndexOf('"', Pos + 1);
                    if (End < 0)
                        throw new FormatException("Не закрыта строка в позиции " + Pos);
                    Result.Append(Expression, Pos + 1, End - Pos - 1);
                    Pos = End + 1;
                }
                else
                {
                    int Start = Pos;
                    while (Pos < Expression.Length && (char.IsLetterOrDigit(Expression[Pos]) || Expression[Pos] == '_' || Expression[Pos] == '.'))
                        Pos++;
                    string Name = Expression.Substring(Start, Pos - Start);
                    T Value;
                    // Names may hold letters, digits, '_' and '.'; an empty name means the current
                    // character starts no operand, such as a stray '-'.
                    if (Name.Length == 0 || !Variables.TryGetValue(Name, out Value))
                        throw new KeyNotFoundException("Неизвестная переменная '" + Name + "'");
                    Result.Append(Value);
                }

                SkipSpaces(Expression, ref Pos);
                if (Pos >= Expression.Length)
                    break;
                if (Expression[Pos] != '+')
                    throw new FormatException("Ожидается '+' в позиции " + Pos);
                Pos++;
            }
            // The result is built as a string, so T must be convertible from string; with
            // Client.City set to Omsk, "City: " + Client.City gives City: Omsk.
            return (T)Convert.ChangeType(Result.ToString(), typeof(T));
        }

        private static void SkipSpaces(string Expression, ref int Pos)
        {
            while (Pos < Expression.Length && char.IsWhiteSpace(Expression[Pos]))
                Pos++;
        }
    }
}
