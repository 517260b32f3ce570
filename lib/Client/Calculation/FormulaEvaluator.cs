/*
 * Evaluates arithmetic formulas by recursive descent, with one evaluator per call holding the
 * text, the variable lookup and a read position that every parse method advances. Evaluate parses
 * a sum and then requires that only whitespace remains. The levels nest sum, product, power, atom,
 * so + and - bind loosest, then * and /, then ^, which is right-associative; unary signs are taken
 * at the power level. Variables are resolved through the caller's callback as soon as they are
 * read, and syntax errors surface as FormulaException with a 1-based position. GetBracketVariables
 * scans text separately without evaluating it.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>The error of a formula that cannot be read or has an unknown variable.</summary>
    public class FormulaException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="FormulaException"/> class.</summary>
        public FormulaException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Evaluates the formulas that the result step calculators build: numbers, variables in square
    /// brackets ("[S1]", "[S1 A1]") or by name, + - * / ^, brackets and the functions
    /// log (base 10), ln, exp, sqrt, abs, sin, cos, tan, min, max and avg.
    /// </summary>
    public class FormulaEvaluator
    {
        private readonly string text;
        /// <summary>
        /// Called once per occurrence, so a variable used twice is looked up twice.
        /// </summary>
        private readonly Func<string, double> variable;
        /// <summary>
        /// Index of the next unread character; it only moves forward.
        /// </summary>
        private int position;

        /// <summary>
        /// Construction is private; Evaluate creates one instance per formula, with position
        /// starting at 0.
        /// </summary>
        private FormulaEvaluator(string text, Func<string, double> variable)
        {
            this.text = text;
            this.variable = variable;
        }

        /// <summary>Evaluates a formula.</summary>
        /// <param name="formula">The formula text.</param>
        /// <param name="variable">Returns the value of a variable by its name (without brackets); throws <see cref="FormulaException"/> for an unknown one.</param>
        public static double Evaluate(string formula, Func<string, double> variable)
        {
            // Null, empty or whitespace-only text is rejected before parsing rather than reported
            // as ending too early.
            if (string.IsNullOrWhiteSpace(formula))
            {
                throw new FormulaException("The formula is empty.");
            }

            var evaluator = new FormulaEvaluator(formula, variable);
            var value = evaluator.ParseSum();
            evaluator.SkipSpaces();
            // Text left after the top-level sum is an error, such as an unmatched ')' in "1)";
            // e.g. "2 3" fails with '3' at position 3.
            if (evaluator.position < formula.Length)
            {
                throw new FormulaException(string.Format("Unexpected '{0}' at position {1}.", formula[evaluator.position], evaluator.position + 1));
            }

            return value;
        }

        /// <summary>Returns the bracketed variable names of a formula, in order of appearance.</summary>
        public static IList<string> GetBracketVariables(string formula)
        {
            // The scan is purely textual: a '[' resets the start, so "[a[b]" returns only "b", and
            // a ']' with no open '[' is ignored. Names are returned untrimmed and duplicates are
            // kept; a null formula gives an empty list.
            var names = new List<string>();
            var start = -1;
            for (var i = 0; i < (formula ?? string.Empty).Length; i++)
            {
                if (formula[i] == '[')
                {
                    start = i + 1;
                }
                else if (formula[i] == ']' && start >= 0)
                {
                    names.Add(formula.Substring(start, i - start));
                    start = -1;
                }
            }

            return names;
        }

        private double ParseSum()
        {
            // Loops rather than recursing, so a - b - c is evaluated left to right as (a - b) - c;
            // e.g. 10 - 4 - 3 gives 3.
            var value = this.ParseProduct();
            while (true)
            {
                if (this.Take('+'))
                {
                    value += this.ParseProduct();
                }
                else if (this.Take('-'))
                {
                    value -= this.ParseProduct();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParseProduct()
        {
            var value = this.ParsePower();
            while (true)
            {
                // The × and ÷ signs are accepted as well as * and /; division by zero follows
                // double arithmetic and gives an infinity or NaN.
                if (this.Take('*') || this.Take('×'))
                {
                    value *= this.ParsePower();
                }
                else if (this.Take('/') || this.Take('÷'))
                {
                    value /= this.ParsePower();
                }
                else
                {
                    return value;
                }
            }
        }

        private double ParsePower()
        {
            // Unary signs bind looser than ^: -2^2 parses as -(2^2) = -4. Because ParsePower is
            // also the operand of * and /, "2*-3" is accepted.
            if (this.Take('-'))
            {
                return -this.ParsePower();
            }

            if (this.Take('+'))
            {
                return this.ParsePower();
            }

            var value = this.ParseAtom();
            // The exponent is parsed by ParsePower again, which makes ^ right-associative: 2^3^2
            // is 2^9 = 512.
            return this.Take('^') ? Math.Pow(value, this.ParsePower()) : value;
        }

        private double ParseAtom()
        {
            this.SkipSpaces();
            // Reaching the end here means an operator or an opening bracket had no operand, as in
            // "1 +".
            if (this.position >= this.text.Length)
            {
                throw new FormulaException("The formula ends too early.");
            }

            var c = this.text[this.position];
            if (c == '(')
            {
                this.position++;
                var value = this.ParseSum();
                this.Expect(')');
                return value;
            }

            if (c == '[')
            {
                // The name is everything up to the next ']', so brackets cannot nest inside a
                // name; it is trimmed before lookup, so "[ S1 A1 ]" asks for "S1 A1".
                var end = this.text.IndexOf(']', this.position);
                if (end < 0)
                {
                    throw new FormulaException("A '[' is not closed.");
                }

                var name = this.text.Substring(this.position + 1, end - this.position - 1);
                this.position = end + 1;
                return this.variable(name.Trim());
            }

            if (char.IsDigit(c) || c == '.')
            {
                var start = this.position;
                // Digits and dots are taken together and validated by TryParse, so "1.2.3" is read
                // as one token and rejected as not a number.
                while (this.position < this.text.Length && (char.IsDigit(this.text[this.position]) || this.text[this.position] == '.'))
                {
                    this.position++;
                }

                // An exponent is taken only when e or E is followed by a digit or a sign, so
                // "1e-3" is one number while "2e" reads 2 and then fails on the unexpected 'e'.
                if (this.position < this.text.Length && (this.text[this.position] == 'e' || this.text[this.position] == 'E')
                    && this.position + 1 < this.text.Length && (char.IsDigit(this.text[this.position + 1]) || this.text[this.position + 1] == '-' || this.text[this.position + 1] == '+'))
                {
                    this.position += 2;
                    while (this.position < this.text.Length && char.IsDigit(this.text[this.position]))
                    {
                        this.position++;
                    }
                }

                double number;
                // Parsing uses the invariant culture, so only '.' is a decimal separator; a ','
                // ends the number and separates function arguments.
                if (!double.TryParse(this.text.Substring(start, this.position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    throw new FormulaException(string.Format("'{0}' is not a number.", this.text.Substring(start, this.position - start)));
                }

                return number;
            }

            if (char.IsLetter(c) || c == '_')
            {
                var start = this.position;
                while (this.position < this.text.Length && (char.IsLetterOrDigit(this.text[this.position]) || this.text[this.position] == '_'))
                {
                    this.position++;
                }

                var name = this.text.Substring(start, this.position - start);
                // A name followed by '(' is a call whose arguments are full sums separated by ','
                // or ';'; an empty list such as "max()" fails because ParseSum needs an operand.
                if (this.Take('('))
                {
                    var arguments = new List<double> { this.ParseSum() };
                    while (this.Take(',') || this.Take(';'))
                    {
                        arguments.Add(this.ParseSum());
                    }

                    this.Expect(')');
                    return Call(name, arguments);
                }

                // A bare pi in any case is the constant; only "[pi]" reaches the callback, and any
                // other bare name goes to the callback unbracketed.
                if (string.Equals(name, "pi", StringComparison.OrdinalIgnoreCase))
                {
                    return Math.PI;
                }

                return this.variable(name);
            }

            throw new FormulaException(string.Format("Unexpected '{0}' at position {1}.", c, this.position + 1));
        }

        private static double Call(string name, List<double> arguments)
        {
            // Names match in any case, and mean is accepted as well as avg. Single-argument
            // functions use only the first argument, so sqrt(9, 4) gives 3; min, max, avg and mean
            // use them all.
            switch (name.ToLowerInvariant())
            {
                case "log":
                    // Non-positive input follows Math.Log10: 0 gives negative infinity and a
                    // negative value NaN.
                    return Math.Log10(arguments[0]);
                case "ln":
                    return Math.Log(arguments[0]);
                case "exp":
                    return Math.Exp(arguments[0]);
                case "sqrt":
                    return Math.Sqrt(arguments[0]);
                case "abs":
                    return Math.Abs(arguments[0]);
                case "sin":
                    return Math.Sin(arguments[0]);
                case "cos":
                    return Math.Cos(arguments[0]);
                case "tan":
                    return Math.Tan(arguments[0]);
                case "min":
                    return arguments.Min();
                case "max":
                    return arguments.Max();
                case "avg":
                case "mean":
                    return arguments.Average();
                default:
                    throw new FormulaException(string.Format("'{0}' is not a known function.", name));
            }
        }

        private void Expect(char c)
        {
            if (!this.Take(c))
            {
                throw new FormulaException(string.Format("'{0}' expected at position {1}.", c, this.position + 1));
            }
        }

        private bool Take(char c)
        {
            // Whitespace before the character is skipped even when it does not match, which lets
            // every parse step ignore spacing.
            this.SkipSpaces();
            if (this.position < this.text.Length && this.text[this.position] == c)
            {
                this.position++;
                return true;
            }

            return false;
        }

        private void SkipSpaces()
        {
            while (this.position < this.text.Length && char.IsWhiteSpace(this.text[this.position]))
            {
                this.position++;
            }
        }
    }
}
