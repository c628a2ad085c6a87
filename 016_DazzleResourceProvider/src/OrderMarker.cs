/*
 * Generates and compares string keys that order items, so a new key can go after or between
 * existing ones without renumbering. Keys use the base-62 digits in Symbols and compare character
 * by character, with a shorter prefix sorting first: "1" < "1U" < "2". GenNext increments the last
 * digit, or appends one after the high digit. Between picks a midpoint digit at the first
 * differing position and extends the key when the neighbours are adjacent. highChar and midChar
 * are static, so SetHighChar changes how every later key is generated.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using Shared;

namespace Dazzle.ResourceProvider
{
    [SuppressMessage("Microsoft.Design", "CA1036:OverrideMethodsOnComparableTypes")]
    public class OrderMarker : IComparable<OrderMarker>, IComparable
    {
        private const char zerochar = '0';
        private const char oneChar = '1';
        /// <summary>
        /// Highest digit that GenNext and Between use before extending a key. midChar is the
        /// Symbols digit at half its index, so the default 'z' (index 61) gives index 30, which is
        /// 'U'.
        /// </summary>
        private static char highChar;
        private static char midChar;
        private const string Symbols = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        private readonly string _value;

        static OrderMarker()
        {
            ResetSetHighChar();
        }

        public static void SetHighChar(char c)
        {
            highChar = c;
            int i = Symbols.CustomIndexOf(c, StringComparison.Ordinal);
            midChar = Symbols[i / 2];
        }

        /// <summary>
        /// '|' sorts after every Symbols character in an ordinal comparison, so this marker follows
        /// any generated key.
        /// </summary>
        public static OrderMarker Infinity => new OrderMarker("|");

        public static void ResetSetHighChar()
        {
            SetHighChar('z');
        }

        private static char NextChar(char c)
        {
            return Symbols[Symbols.CustomIndexOf(c, StringComparison.Ordinal) + 1];
        }

        /// <summary>
        /// Picks the digit at the rounded-up midpoint of the two indices: '0' and 'z' give index
        /// 31, which is 'V'. When c2 is not in Symbols, its index counts as one past the end. A
        /// result beyond the table falls back to c2.
        /// </summary>
        private static char MidChar(char c1, char c2)
        {
            int i1 = Symbols.CustomIndexOf(c1, StringComparison.Ordinal);
            int i2 = Symbols.CustomIndexOf(c2, StringComparison.Ordinal);
            if (i2 < 0)
            {
                i2 = Symbols.Length;
            }

            int d = (i2 - i1 + 1) / 2 + i1;
            return d < Symbols.Length ? Symbols[d] : c2;
        }

        /// <summary>
        /// Increments the last digit, so "a9" becomes "aA". When that digit is already highChar, it
        /// appends '1' instead, so "z" becomes "z1", which still sorts after "z".
        /// </summary>
        private static string GenNext(string order)
        {
            // make next
            int length = order.Length - 1;
            char lastChar = order[length];
            if (lastChar == highChar)
            {
                return order + oneChar;
            }
            else
            {
                return order.Substring(0, length) + NextChar(lastChar);
            }
        }

        /// <summary>
        /// Assumes that o1 comes before o2, and inserts a order field between them
        /// </summary>
        private static string Between(string o1, string o2)
        {
            int l1 = o1.Length;
            int l2 = o2.Length;

            string adder = "";

            if (o1 == o2)
            {
                return o1;
            }

            int x = 0;
            do
            {
                char c1;
                if (x >= l1)
                {
                    c1 = zerochar;
                    adder += zerochar;
                }
                else
                {
                    c1 = o1[x];
                }
                char c2 = (x >= l2) ? zerochar : o2[x];

                if (c1 != c2)
                {
                    // If the midpoint is a new digit, or this is not o2's last position, the
                    // prefix plus that digit already fits between the two keys: "1" and "5" give
                    // "3".
                    char cmid = MidChar(c1, c2);
                    if (cmid != c2 || x != (l2 - 1))
                    {
                        return (x < l1)
                            ? o1.Substring(0, x) + cmid
                            : x == l1 ? o1 + cmid : o1 + adder + cmid;
                    }

                    // Adjacent digits at o2's last position, as in "1" and "2". Walk right through
                    // o1 and place a digit between its next non-high digit and highChar, so "1"
                    // and "2" give "1U".
                    x++;

                    for (; ; )
                    {
                        char c;
                        if (x < l1)
                        {
                            c = o1[x];
                        }
                        else
                        {
                            c = zerochar;
                        }

                        if (c != highChar)
                        {
                            return (x < l1)
                                               ? o1.Substring(0, x) + MidChar(c, highChar)
                                               : x == l1 ? o1 + midChar : o1 + adder + midChar;
                        }

                        x++;
                    }
                }

                x++;
            } while (true);
        }

        [DebuggerStepThrough]
        public OrderMarker(string value)
        {
            _value = value;
        }

        public string Text => _value;

        [DebuggerStepThrough]
        public override string ToString()
        {
            return _value;
        }

        [DebuggerStepThrough]
        public int CompareTo(OrderMarker other)
        {
            if (other == null)
            {
                return 0;
            }

            string s1 = _value;
            string s2 = other._value;

            int position = 0;

            do
            {
                if (s1.Length == position)
                {
                    return (s2.Length == position) ? 0 : -1;
                }

                if (s2.Length == position)
                {
                    return 1;
                }

                // Compares char codes, and digits, uppercase and lowercase rise in the same order
                // as Symbols.
                int c = s1[position].CompareTo(s2[position]);
                if (c != 0)
                {
                    return c;
                }

                position++;
            } while (true);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as OrderMarker);
        }

        public static OrderMarker Zero { [DebuggerStepThrough] get => new OrderMarker(zerochar.ToString()); }

        public OrderMarker Next { [DebuggerStepThrough] get => new OrderMarker(GenNext(_value)); }

        public static OrderMarker Between(OrderMarker a, OrderMarker b)
        {
            return new OrderMarker(Between(a._value, b._value));
        }

        #region equality checks
        
        public override bool Equals(object obj)
        {
            return Equals(obj as OrderMarker);
        }

        public bool Equals(OrderMarker other)
        {
            return (other != null) && (_value == other._value);
        }

        public override int GetHashCode()
        {
            return _value.GetPersistentHashCode();
        }

        #endregion
    }
}
