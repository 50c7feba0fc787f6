/*
 * Evaluates an expression string against a data object in a single pass. A recursive-descent
 * parser has one method per precedence level, from ParseOr down to ParsePrimary, and each computes
 * the value of what it reads instead of building a tree. All of them share the cursor pos, and
 * Accept and Peek skip whitespace before matching, so callers never skip spaces themselves. Names
 * other than true, false and null are looked up through Data.Opt, and the result is turned into
 * text by Format. Any FormatException raised through Fail ends the evaluation in parse, which logs
 * it and returns "false".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using gs.data;
using gs.log;

namespace gs.eval.parser
{
    /// <summary>
    /// Evaluates an expression over a data tree (the player's state): parse() gives its value as text ("true" or "false"
    /// for a condition). The language:
    /// - literals: numbers (12, 0.5), strings ('a' or "a"), true, false, null;
    /// - paths into the data: account.level, tracking.fb-connected.count (a '-' between letters belongs to the name;
    ///   write subtraction with spaces); a missing path is null;
    /// - operators, loosest first: || ; &amp;&amp; ; == != ; &lt; &lt;= &gt; &gt;= ; + - ; * / % ; unary ! and -; and parentheses.
    /// Numbers compare as numbers, anything else by its text; + of two non-numbers joins their texts. In conditions
    /// null, false, 0, "" and empty lists and maps are false. A malformed expression is logged and gives "false".
    /// </summary>
    public class ExpressionParser
    {
        private static readonly Logger logger = LoggerFactory.GetLogger("gs.eval.parser.ExpressionParser");

        private readonly string expression;
        private readonly object data;
        /// <summary>
        /// Index of the next unread character; each Parse method advances it past what it consumed.
        /// </summary>
        private int pos;
        /// <summary>
        /// How many right-hand sides of || are being read only to move past them because the left
        /// side was already true; while it is above zero, Number turns non-numeric operands into 0
        /// instead of failing.
        /// </summary>
        private int skip;

        public ExpressionParser(string expression, object data)
        {
            // A null expression becomes empty, which parse reports as "unexpected end" and answers
            // "false".
            this.expression = expression ?? string.Empty;
            this.data = data;
        }

        public string parse()
        {
            try
            {
                // Resetting the cursor and skip depth lets the same instance be evaluated again
                // with the same result.
                pos = 0;
                skip = 0;
                object value = ParseOr();
                SkipSpaces();
                // Text left after a complete expression is an error: '1 2' stops after 1 and fails
                // at the 2.
                if (pos < expression.Length)
                {
                    throw Fail("unexpected '" + expression[pos] + "'");
                }
                return Format(value);
            }
            catch (FormatException e)
            {
                logger.Error("Cannot evaluate expression '{0}': {1}", expression, e.Message);
                return "false";
            }
        }

        private object ParseOr()
        {
            object left = ParseAnd();
            while (Accept("||"))
            {
                // The right side is always parsed so that pos moves past it; when the left is
                // already true, skip is raised around it so that an operand like 'x' * 2 there
                // cannot fail. The result is a bool, not an operand: 'a' || 'b' gives true.
                bool done = IsTrue(left);
                if (done)
                {
                    skip++;
                }
                object right = ParseAnd();
                if (done)
                {
                    skip--;
                }
                left = done || IsTrue(right);
            }
            return left;
        }

        private object ParseAnd()
        {
            object left = ParseEquality();
            while (Accept("&&"))
            {
                object right = ParseEquality();
                // Both sides are evaluated in full with no skip, and the result is a bool.
                left = IsTrue(left) && IsTrue(right);
            }
            return left;
        }

        private object ParseEquality()
        {
            object left = ParseComparison();
            while (true)
            {
                if (Accept("=="))
                {
                    // A numeric string matches a number only through their texts: '1' == 1
                    // compares "1" with "1" and is true.
                    left = AreEqual(left, ParseComparison());
                }
                else if (Accept("!="))
                {
                    left = !AreEqual(left, ParseComparison());
                }
                else
                {
                    return left;
                }
            }
        }

        private object ParseComparison()
        {
            object left = ParseAdditive();
            while (true)
            {
                // The two-character operators are tried first; otherwise '<=' would be read as '<'
                // followed by a stray '='.
                string op = Accept("<=") ? "<=" : Accept(">=") ? ">=" : Accept("<") ? "<" : Accept(">") ? ">" : null;
                if (op == null)
                {
                    return left;
                }
                // Comparisons chain on the bool they produce: 1 < 2 < 3 becomes true < 3, which
                // compares the texts "true" and "3" and gives false.
                int order = Compare(left, ParseAdditive());
                left = op == "<" ? order < 0 : op == "<=" ? order <= 0 : op == ">" ? order > 0 : order >= 0;
            }
        }

        private object ParseAdditive()
        {
            object left = ParseMultiplicative();
            while (true)
            {
                if (Accept("+"))
                {
                    object right = ParseMultiplicative();
                    double a, b;
                    // '+' adds only when both sides are non-string numbers and otherwise joins
                    // their texts, so '5' + 1 gives "51", while '5' - 1 gives 4 because Number
                    // parses numeric strings.
                    left = TryNumber(left, out a) && TryNumber(right, out b) ? (object)(a + b) : Text(left) + Text(right);
                }
                else if (Accept("-"))
                {
                    left = Number(left) - Number(ParseMultiplicative());
                }
                else
                {
                    return left;
                }
            }
        }

        private object ParseMultiplicative()
        {
            object left = ParseUnary();
            while (true)
            {
                if (Accept("*"))
                {
                    left = Number(left) * Number(ParseUnary());
                }
                else if (Accept("/"))
                {
                    // Division is double arithmetic, so 1 / 0 gives infinity rather than an error.
                    left = Number(left) / Number(ParseUnary());
                }
                else if (Accept("%"))
                {
                    left = Number(left) % Number(ParseUnary());
                }
                else
                {
                    return left;
                }
            }
        }

        private object ParseUnary()
        {
            if (Accept("!"))
            {
                return !IsTrue(ParseUnary());
            }
            if (Accept("-"))
            {
                return -Number(ParseUnary());
            }
            return ParsePrimary();
        }

        private object ParsePrimary()
        {
            SkipSpaces();
            if (pos >= expression.Length)
            {
                throw Fail("unexpected end");
            }
            char c = expression[pos];
            if (c == '(')
            {
                pos++;
                object value = ParseOr();
                if (!Accept(")"))
                {
                    throw Fail("')' expected");
                }
                return value;
            }
            if (c == '\'' || c == '"')
            {
                return ParseString(c);
            }
            // A leading dot starts a number only when a digit follows, so .5 reads as 0.5.
            if (char.IsDigit(c) || (c == '.' && pos + 1 < expression.Length && char.IsDigit(expression[pos + 1])))
            {
                int start = pos;
                // Digits and dots are gathered greedily and then parsed, so 1.2.3 fails as a bad
                // number; no sign or exponent is read here.
                while (pos < expression.Length && (char.IsDigit(expression[pos]) || expression[pos] == '.'))
                {
                    pos++;
                }
                double number;
                if (!double.TryParse(expression.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw Fail("bad number");
                }
                return number;
            }
            if (char.IsLetter(c) || c == '_')
            {
                string name = ParseName();
                switch (name)
                {
                    case "true":
                        return true;
                    case "false":
                        return false;
                    case "null":
                        return null;
                    default:
                        // Any other name, including its dots and dashes, is a path that is passed
                        // to Data.Opt together with the whole data object.
                        return Data.Opt(data, name);
                }
            }
            throw Fail("unexpected '" + c + "'");
        }

        private string ParseString(char quote)
        {
            StringBuilder text = new StringBuilder();
            pos++;
            while (pos < expression.Length && expression[pos] != quote)
            {
                // A backslash makes the next character literal, so 'it\'s' gives it's and \n gives
                // the letter n.
                if (expression[pos] == '\\' && pos + 1 < expression.Length)
                {
                    pos++;
                }
                text.Append(expression[pos]);
                pos++;
            }
            if (pos >= expression.Length)
            {
                throw Fail("unterminated string");
            }
            pos++;
            return text.ToString();
        }

        private string ParseName()
        {
            int start = pos;
            while (pos < expression.Length)
            {
                char c = expression[pos];
                // A dash joins a name only when it sits between a letter or digit and a following
                // letter: fb-connected is one name, a-1 reads as a minus 1, and a - b subtracts.
                bool part = char.IsLetterOrDigit(c) || c == '_' || c == '.'
                    || (c == '-' && pos > start && char.IsLetterOrDigit(expression[pos - 1])
                        && pos + 1 < expression.Length && char.IsLetter(expression[pos + 1]));
                if (!part)
                {
                    break;
                }
                pos++;
            }
            return expression.Substring(start, pos - start);
        }

        private bool Peek(string token)
        {
            SkipSpaces();
            // Comparing token.Length characters fails when fewer characters remain, so a token
            // never matches past the end of the text.
            return string.CompareOrdinal(expression, pos, token, 0, token.Length) == 0;
        }

        private bool Accept(string token)
        {
            if (!Peek(token))
            {
                return false;
            }
            pos += token.Length;
            return true;
        }

        private void SkipSpaces()
        {
            while (pos < expression.Length && char.IsWhiteSpace(expression[pos]))
            {
                pos++;
            }
        }

        private FormatException Fail(string message)
        {
            return new FormatException(message + " at " + pos);
        }

        /// <summary>
        /// Null and false are false; numbers are true when non-zero, strings and collections when
        /// non-empty, and any other object is true.
        /// </summary>
        private static bool IsTrue(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            double number;
            if (!(value is string) && TryNumber(value, out number))
            {
                return number != 0;
            }
            string text = value as string;
            if (text != null)
            {
                return text.Length > 0;
            }
            ICollection collection = value as ICollection;
            return collection == null || collection.Count > 0;
        }

        private static bool AreEqual(object left, object right)
        {
            double a, b;
            if (TryNumber(left, out a) && TryNumber(right, out b))
            {
                return a == b;
            }
            if (left == null || right == null)
            {
                // Null equals only null, so null == 'null' is false even though both have the text
                // "null".
                return left == null && right == null;
            }
            return Text(left) == Text(right);
        }

        private static int Compare(object left, object right)
        {
            double a, b;
            if (TryNumber(left, out a) && TryNumber(right, out b))
            {
                return a.CompareTo(b);
            }
            // Non-numbers compare by ordinal text, so '10' < 9 compares "10" with "9" and is true.
            return string.CompareOrdinal(Text(left), Text(right));
        }

        private static bool TryNumber(object value, out double number)
        {
            number = 0;
            if (value == null || value is bool || value is string)
            {
                // Strings and bools never count as numbers, not even '5' or true; any other
                // IConvertible, such as a long or double from a JSON tree, is converted.
                return false;
            }
            if (value is IConvertible)
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        private double Number(object value)
        {
            double number;
            if (TryNumber(value, out number))
            {
                return number;
            }
            string text = value as string;
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            // Inside a short-circuited ||, a value that cannot be a number counts as 0 so that the
            // skipped side still parses.
            if (skip > 0)
            {
                return 0;
            }
            throw Fail("a number is needed, not " + Format(value));
        }

        private static string Text(object value)
        {
            return value == null ? "null" : Format(value);
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            double number;
            if (!(value is string) && TryNumber(value, out number))
            {
                // Whole doubles print without a decimal point, so 12 and 1 + 2 give "12" and "3".
                return number.ToString(CultureInfo.InvariantCulture);
            }
            if (value is string)
            {
                return (string)value;
            }
            // Lists, maps and other objects are written as JSON text; a list of 1 and 2 gives
            // [1,2].
            return JSON.Stringify(value);
        }
    }
}
