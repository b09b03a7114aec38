/*
 * A small recursive-descent JSON reader, plus a value tree that writes itself back out as JSON.
 * Parse trims the input and hands it to ParseValue, which looks at one character and dispatches to
 * the object, array, string, number or symbol reader. Objects and arrays call ParseValue again for
 * each member. All readers share the input string, a read offset and a one-character pushback
 * slot, which the number and symbol readers use to return the character that ended them. Malformed
 * input detected by a reader raises a plain Exception carrying the current offset, and each value
 * class renders itself through Build.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace Obvivia.ConnectorCommon
{
    public enum JSONType { String, Number, Object, Array, Boolean, Null };

    public class JSONParser
    {
        enum StringParse { Idle, Escape, Hex };

        // The JSONParser
        string sInput;
        /// <summary>
        /// Index of the next unread character in sInput. At sInput.Length the readers get '\0'
        /// instead of an exception.
        /// </summary>
        int nOffset;
        char cUnread = ' ';
        /// <summary>
        /// When set, cUnread is returned by the next PeekChar or GetChar ahead of any character
        /// from sInput. Only one character can be pushed back at a time.
        /// </summary>
        bool bUnread;

        public static JSONValue Parse(string Input)
        {
            JSONParser objParser = new JSONParser();
            // Only leading and trailing whitespace is removed here. The readers below consume
            // characters exactly as they appear.
            objParser.sInput = Input.Trim();
            objParser.nOffset = 0;
            return objParser.ParseValue();
        }

        /// <summary>
        /// Builds a fresh exception on each access, reporting the offset at the moment of the
        /// throw. Because GetChar advances before the check, that offset may already be one past
        /// the offending character.
        /// </summary>
        System.Exception ParseException
        {
            get
            {
                return new Exception(String.Format("Invalid JSON string at position '{0}'.", nOffset));
            }
        }

        /// <summary>
        /// Returns the next character without consuming it: the pushed-back one first, then sInput
        /// at the offset, or '\0' once the offset reaches the end.
        /// </summary>
        char PeekChar()
        {
            if (bUnread)
                return cUnread;
            else if (nOffset == sInput.Length)
                return '\0';
            else if (nOffset > sInput.Length)
                throw ParseException;
            else
                return sInput[nOffset];
        }

        /// <summary>
        /// Uses the same order as PeekChar but consumes the character, by clearing the pushback
        /// flag or advancing the offset. At the end it keeps returning '\0' without moving, so
        /// callers must test for it.
        /// </summary>
        char GetChar()
        {
            if (bUnread)
            {
                bUnread = false;
                return cUnread;
            }
            else if (nOffset == sInput.Length)
                return '\0';
            else if (nOffset > sInput.Length)
                throw ParseException;
            else
                return sInput[nOffset++];
        }

        void VerifyNextChar(char Required)
        {
            char c = GetChar();
            if (c != Required)
                throw ParseException;
        }

        /// <summary>
        /// The character was already consumed from sInput, so the offset stays put and the
        /// character is replayed from the slot.
        /// </summary>
        private void UnreadChar(char c)
        {
            bUnread = true;
            cUnread = c;
        }

        /// <summary>
        /// The first character alone decides the reader. A '-' or a digit means a number, any
        /// letter means a true/false/null symbol, and '\0' at the end of input falls through to the
        /// exception.
        /// </summary>
        public JSONValue ParseValue()
        {
            char ch = PeekChar();

            if (ch == '{')
                return ParseObject();
            else if (ch == '[')
                return ParseArray();
            else if (ch == '"')
                return ParseString();
            else if (ch == '-')
                return ParseNumber();
            else if (char.IsDigit(ch))
                return ParseNumber();
            else if (char.IsLetter(ch))
                return ParseSymbol();
            else
                throw ParseException;
        }

        JSONObject ParseObject()
        {
            VerifyNextChar('{');
            JSONObject obj = new JSONObject();
            // An immediate '}' yields an empty object. Otherwise each member is read as a string
            // key, ':', a value, and then ',' or '}'.
            if (PeekChar() != '}')
            {
                while (true)
                {
                    // Required, no way around it!
                    JSONValue name = ParseValue();
                    // Keys must parse as JSON strings, so a number or symbol in key position is
                    // rejected.
                    if (!(name is JSONString))
                        throw ParseException;

                    if (GetChar() != ':')
                        throw ParseException;

                    // The value is parsed before the insert. Dictionary.Add throws
                    // ArgumentException when the same key appears twice in one object.
                    obj.Values.Add(((JSONString)name).Value, ParseValue());

                    // This GetChar also receives a character pushed back by a number or symbol
                    // value, which is how input such as 1, or true} is finished.
                    char cNext = GetChar();
                    if (cNext == '}')
                        break;
                    else if (cNext != ',')
                        throw ParseException;
                }
            }
            else
                GetChar(); // This one should be a }

            return obj;
        }

        JSONArray ParseArray()
        {
            VerifyNextChar('[');

            JSONArray arr = new JSONArray();
            // Arrays follow the same shape as objects: empty on an immediate ']', else a value
            // followed by ',' or ']'. A comma directly before ']' sends ParseValue into the
            // exception.
            if (PeekChar() != ']')
            {
                while (true)
                {
                    arr.Values.Add(ParseValue());
                    
                    char c = GetChar();
                    if (c == ']')
                        break;
                    else if (c != ',')
                        throw ParseException;
                }
            }
            else
                GetChar(); // This one is the ]

            return arr;
        }

        /// <summary>
        /// A state machine over the characters after the opening quote. Idle copies characters
        /// until a backslash, and Escape maps one letter to its character or enters Hex. Hex
        /// gathers exactly four hex digits into one UTF-16 code unit.
        /// </summary>
        JSONString ParseString()
        {
            StringBuilder sb = new StringBuilder();
            StringParse parse = StringParse.Idle;
            int nHexCount = 0;
            int nHexCodepoint = 0;

            VerifyNextChar('"');

            char c = GetChar();
            // The loop stops only on a quote seen in Idle state. An escaped quote arrives in
            // Escape state and becomes part of the text. The end of the input before that quote
            // rejects the document.
            while (c != '"' || parse != StringParse.Idle)
            {
                // GetChar returns '\0' both for a literal NUL and at the end of input. The offset
                // test tells them apart, so only reaching the end rejects the string.
                if (c == '\0' && nOffset == sInput.Length)
                    throw ParseException;

                switch (parse)
                {
                    case StringParse.Idle:
                        if (c == '\\')
                            parse = StringParse.Escape;
                        else
                            sb.Append(c);
                        break;
                    case StringParse.Escape:
                        switch (c)
                        {
                            case '"':
                                sb.Append('"');
                                parse = StringParse.Idle;
                                break;
                            case '\\':
                                sb.Append('\\');
                                parse = StringParse.Idle;
                                break;
                            case '/':
                                sb.Append('/');
                                parse = StringParse.Idle;
                                break;
                            case 'b':
                                sb.Append('\b');
                                parse = StringParse.Idle;
                                break;
                            case 'f':
                                sb.Append('\f');
                                parse = StringParse.Idle;
                                break;
                            case 'n':
                                sb.Append('\n');
                                parse = StringParse.Idle;
                                break;
                            case 'r':
                                sb.Append('\r');
                                parse = StringParse.Idle;
                                break;
                            case 't':
                                sb.Append('\t');
                                parse = StringParse.Idle;
                                break;
                            case 'u':
                                nHexCount = 0;
                                nHexCodepoint = 0;
                                parse = StringParse.Hex;
                                break;
                            default:
                                throw ParseException;
                        }
                        break;
                    case StringParse.Hex:
                        if (char.IsDigit(c))
                        {
                            nHexCodepoint = nHexCodepoint * 16 + (c - '0');
                            nHexCount++;
                        }
                        else if (c >= 'A' && c <= 'F')
                        {
                            nHexCodepoint = nHexCodepoint * 16 + (c - 'A' + 10);
                            nHexCount++;
                        }
                        else if (c >= 'a' && c <= 'f')
                        {
                            nHexCodepoint = nHexCodepoint * 16 + (c - 'a' + 10);
                            nHexCount++;
                        }
                        else
                            throw ParseException;

                        // A non-hex character before the fourth digit raises. A closing quote in
                        // Hex state also raises, because the loop only stops on a quote in Idle.
                        if (nHexCount == 4)
                        {
                            sb.Append((char)nHexCodepoint);
                            parse = StringParse.Idle;
                        }
                        break;
                }

                c = GetChar();
            } // while

            return new JSONString(sb.ToString());
        }

        /// <summary>
        /// Idle expects a sign or the first digit, and Value reads integer digits. Fraction reads
        /// the digits after '.', Exp reads the exponent's sign or first digit, and Exp2 reads the
        /// remaining exponent digits.
        /// </summary>
        enum NumberParse { Idle, Value, Fraction, Exp, Exp2, Done };

        /// <summary>
        /// Reads one number and pushes back the first character that cannot belong to it. The
        /// caller then consumes that character as a separator or closing bracket.
        /// </summary>
        JSONNumber ParseNumber()
        {
            NumberParse parse = NumberParse.Idle;
            // Doubles, so that twenty or more digits lose precision instead of overflowing.
            double dIntegerVal = 0;
            double dFractionVal = 0;
            int nFractionDigits = 0;
            long lExpVal = 0;
            int nSign = 1;
            int nExpSign = 1;

            while (parse != NumberParse.Done)
            {
                char c = GetChar();

                switch (parse)
                {
                    case NumberParse.Idle:
                        if (c == '-')
                            nSign = -1;
                        else if (char.IsDigit(c))
                        {
                            // The first digit seeds the integer part and moves to Value. A '-'
                            // followed by anything other than a digit or another '-' raises.
                            dIntegerVal = c - '0';
                            parse = NumberParse.Value;
                        }
                        else
                            throw ParseException;
                        break;

                    case NumberParse.Value:
                        if (char.IsDigit(c))
                            dIntegerVal = dIntegerVal * 10 + (c - '0');
                        else if (c == '.')
                            parse = NumberParse.Fraction;
                        else if (c == 'e' || c == 'E')
                            parse = NumberParse.Exp;
                        else
                        {
                            UnreadChar(c);
                            parse = NumberParse.Done;
                        }
                        break;

                    // Fraction digits are kept as an integer plus a count. For example, 1.05 holds
                    // 5 with two digits and becomes 1 + 5/10^2 = 1.05 at the end.
                    case NumberParse.Fraction:
                        if (char.IsDigit(c))
                        {
                            dFractionVal = dFractionVal * 10 + (c - '0');
                            nFractionDigits++;
                        }
                        else if (c == 'e' || c == 'E')
                            parse = NumberParse.Exp;
                        else
                        {
                            UnreadChar(c);
                            parse = NumberParse.Done;
                        }
                        break;

                    // After 'e' a sign or digit is required. A sign alone contributes no digit, so
                    // the exponent stays 0 if none follow.
                    case NumberParse.Exp:
                        if (char.IsDigit(c))
                        {
                            lExpVal = lExpVal * 10 + (c - '0');
                            parse = NumberParse.Exp2;
                        }
                        else if (c == '-')
                        {
                            nExpSign = -1;
                            parse = NumberParse.Exp2;
                        }
                        else if (c == '+')
                            parse = NumberParse.Exp2;
                        else
                            throw ParseException;
                        break;

                    case NumberParse.Exp2:
                        if (char.IsDigit(c))
                            lExpVal = lExpVal * 10 + (c - '0');
                        else
                        {
                            UnreadChar(c);
                            parse = NumberParse.Done;
                        }
                        break;
                }
            } // while

            // Worked example for -12.5e2: sign -1, integer 12, fraction 5 over one digit and
            // exponent +2 give -1 * (12 + 5/10) * 100 = -1250.
            double d = nSign * (dIntegerVal + dFractionVal / Math.Pow(10.0, nFractionDigits)) *
                Math.Pow(10.0, nExpSign * lExpVal);
            return new JSONNumber(d);
        }

        /// <summary>
        /// Collects a run of letters, pushes back the character that ended it, and matches the
        /// lowercased word, so TRUE and Null are accepted too. A null becomes a bare JSONValue.
        /// </summary>
        JSONValue ParseSymbol()
        {
            StringBuilder sb = new StringBuilder();

            char c = GetChar();
            while (char.IsLetter(c))
            {
                sb.Append(c);
                c = GetChar();
            }

            // Unread our character
            UnreadChar(c);

            string sSymbol = sb.ToString().ToLower();
            switch (sSymbol)
            {
                case "true":
                    return new JSONBoolean(true);
                case "false":
                    return new JSONBoolean(false);
                case "null":
                    return new JSONValue();
                default:
                    throw ParseException;
            }
        }
    }

    /// <summary>
    /// The base class doubles as the JSON null value: its Type is Null and Build writes null.
    /// Subclasses override both.
    /// </summary>
    public class JSONValue
    {
        public virtual JSONType Type { get { return JSONType.Null; } }

        public virtual void Build(StringBuilder sb)
        {
            sb.Append("null");
        }

        public string ToJSON()
        {
            StringBuilder sb = new StringBuilder();
            Build(sb);
            return sb.ToString();
        }
    }

    public class JSONString : JSONValue
    {
        public string Value = String.Empty;

        public JSONString(String InitialValue)
        {
            Value = InitialValue;
        }

        public override JSONType Type { get { return JSONType.String; } }
        /// <summary>
        /// Returns the raw text without quotes or escapes, unlike Build.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }

        public override void Build(StringBuilder sb)
        {
            Encode(Value, sb);
        }

        public static void Encode(string Target, StringBuilder sb)
        {
            sb.Append('\"');
            foreach (char c in Target)
            {
                switch (c)
                {
                    case '\b':
                        sb.Append('\\');
                        sb.Append('b');
                        break;
                    case '\f':
                        sb.Append('\\');
                        sb.Append('f');
                        break;
                    case '\n':
                        sb.Append('\\');
                        sb.Append('n');
                        break;
                    case '\r':
                        sb.Append('\\');
                        sb.Append('r');
                        break;
                    case '\t':
                        sb.Append('\\');
                        sb.Append('t');
                        break;
                    case '\"':
                        sb.Append('\\');
                        sb.Append('"');
                        break;
                    case '\\':
                        sb.Append('\\');
                        sb.Append('\\');
                        break;
                    case '/':
                        sb.Append('\\');
                        sb.Append('/');
                        break;
                    default:
                        if (c < 0x20 || c > 0x7E)
                            sb.Append(String.Format("\\u{0:x4}", (int)c));
                        else
                            sb.Append(c);
                        break;
                }
            } // foreach char

            sb.Append('\"');
        }
    } // JSONString

    public class JSONNumber : JSONValue
    {
        public Double Value;

        public JSONNumber(Double InitialValue)
        {
            Value = InitialValue;
        }

        public override JSONType Type { get { return JSONType.Number; } }
        /// <summary>
        /// Uses the current culture, so the decimal separator can differ here. Build always writes
        /// the invariant '.', for example 1250.5 on any machine.
        /// </summary>
        public override string ToString()
        {
            return Value.ToString();
        }

        public override void Build(StringBuilder sb)
        {
            sb.Append(Value.ToString(CultureInfo.InvariantCulture));
        }
    } // JSONNumber

    public class JSONBoolean : JSONValue
    {
        public Boolean Value;

        public JSONBoolean(Boolean InitialValue)
        {
            Value = InitialValue;
        }

        public override JSONType Type { get { return JSONType.Boolean; } }
        public override string ToString()
        {
            return Value.ToString();
        }

        public override void Build(StringBuilder sb)
        {
            // Writes lowercase JSON literals, whereas ToString gives .NET's True and False.
            sb.Append(Value ? "true" : "false");
        }
    } // JSONBoolean

    public class JSONObject : JSONValue
    {
        public override JSONType Type { get { return JSONType.Object; } }
        /// <summary>
        /// Keys are unique per object. Build writes them in the dictionary's enumeration order,
        /// which need not match the source order.
        /// </summary>
        public Dictionary<string, JSONValue> Values = new Dictionary<string, JSONValue>();

        public override void Build(StringBuilder sb)
        {
            sb.Append('{');
            bool bFirst = true;
            foreach (string sKey in Values.Keys)
            {
                if (!bFirst)
                    sb.Append(',');
                else
                    bFirst = false;

                JSONString.Encode(sKey, sb);
                sb.Append(':');
                Values[sKey].Build(sb);
            } // foreach KV
            sb.Append('}');
        }
    } // JSONObject

    public class JSONArray : JSONValue
    {
        public override JSONType Type { get { return JSONType.Array; } }
        /// <summary>
        /// Elements stay in source order, and Build writes them comma-separated in list order.
        /// </summary>
        public List<JSONValue> Values = new List<JSONValue>();

        public override void Build(StringBuilder sb)
        {
            sb.Append('[');
            bool bFirst = true;
            foreach (JSONValue val in Values)
            {
                if (!bFirst)
                    sb.Append(',');
                else
                    bFirst = false;

                val.Build(sb);
            }
            sb.Append(']');
        }

    } // JSONArray
}
