using System.Globalization;
using System.Text;
using FastScript.Lexer;
using FastScript.Utils;

namespace FastScript.CSharp;

/// <summary>C# lexer.</summary>
/// <remarks>
/// Tokens (Position = start of the token, the widths of all tokens add up to the source length):
/// - Trivia: whitespace, line breaks, // and /* */ comments; consecutive trivia is one token.
///   In TriviaMode.None no trivia tokens are made: the trivia width goes to the next token.
/// - Ident: identifier (letters, digits, '_'); Keyword if it is in Keywords. @name is an Ident
///   whose Span is the name without '@'.
/// - Number: Value is the typed CLR value: int, uint, long or ulong (C# rules for no suffix and
///   the suffixes u, l, ul, lu), double (no suffix or d), float (f), decimal (m).
///   Decimal, hex (0x) and binary (0b) integers, '_' digit separators, reals with '.' and exponent.
/// - String: "..." and @"..." (Value is the unescaped string), and char literals 'x':
///   a char literal is a String token whose Value is a System.Char.
///   Span is the source text including the quotes.
/// - Char: every other operator or punctuation char, one token per char.
/// - Invalid: an unexpected char (error cs9).
/// - Eof: width 0 (or the trailing trivia in TriviaMode.None), Position = source length.
/// Error codes: cs1 unterminated string, cs2 unterminated char literal, cs3 unterminated comment,
/// cs4 invalid number, cs5 integral constant too large, cs6 real constant out of range,
/// cs7 unrecognized escape sequence, cs8 char literal not one char, cs9 unexpected char.
/// </remarks>
public class CSharpLexer : LexerBase
{
    private const string Punctuation = "{}[]().,:;+-*/%&|^!~=<>?";

    /// <summary>Initializes a new instance of the <see cref="CSharpLexer"/> class.</summary>
    /// <param name="languageProvider">Language provider.</param>
    public CSharpLexer(LanguageProviderBase languageProvider) : base(languageProvider)
    {
    }

    /// <summary>Get token.</summary>
    /// <param name="token">Token.</param>
    public override void GetToken(LexerToken token)
    {
        // Start before any trivia. In TriviaMode.None the skipped trivia is counted into this
        // token's width, so the widths still add up to the source length.
        int start = _position;
        // Trivia is always skipped first. Only in TriviaMode.All is it returned as its own token,
        // and the real token then comes on the next call.
        if (SkipTrivia() && TriviaMode == TriviaMode.All)
        {
            token.Set(TokenKind.Trivia, start, _position - start, new CharSpan(_text, start, _position - start));
            return;
        }

        int pos = _position;
        if (pos >= _size)
        {
            // At the end, the width is any trailing trivia that was not returned as a token.
            token.Set(TokenKind.Eof, pos, pos - start, new CharSpan(_text, pos, 0));
            return;
        }

        var ch = _text[pos];
        // A '@' starts an identifier only before a letter or '_'. Before '"' it starts a verbatim
        // string, and anywhere else it becomes an Invalid char.
        if (IsIdentStart(ch) || ch == '@' && IsIdentStart(Peek(1)))
        {
            ReadIdent(token, start);
        }
        else if (IsDigit(ch) || ch == '.' && IsDigit(Peek(1)))
        {
            // A '.' starts a number only before a digit, so ".5" is a number and a lone '.' is
            // punctuation.
            var value = ReadNumber();
            token.SetValue(TokenKind.Number, pos, _position - start, new CharSpan(_text, pos, _position - pos), value);
        }
        else if (ch == '"' || ch == '@' && Peek(1) == '"')
        {
            var value = ch == '"' ? ReadString() : ReadVerbatimString();
            token.SetValue(TokenKind.String, pos, _position - start, new CharSpan(_text, pos, _position - pos), value);
        }
        else if (ch == '\'')
        {
            var value = ReadCharLiteral();
            token.SetValue(TokenKind.String, pos, _position - start, new CharSpan(_text, pos, _position - pos), value);
        }
        else
        {
            // The char is consumed before it is classified, so punctuation and Invalid tokens are
            // one char wide plus any leading trivia.
            _position++;
            if (Punctuation.IndexOf(ch) >= 0)
            {
                token.SetChar(pos, _position - start, new CharSpan(_text, pos, 1), ch);
            }
            else
            {
                Error(pos, "cs9");
                token.Set(TokenKind.Invalid, pos, _position - start, new CharSpan(_text, pos, 1));
            }
        }
    }

    private char Peek(int offset)
    {
        // Past the end this gives '\0', which matches no digit, letter or quote, so lookahead
        // stops there.
        return _position + offset < _size ? _text[_position + offset] : '\0';
    }

    private static bool IsDigit(char ch) => ch >= '0' && ch <= '9';

    private static int HexValue(char ch) => IsDigit(ch) ? ch - '0' : ch >= 'a' && ch <= 'f' ? ch - 'a' + 10 : ch >= 'A' && ch <= 'F' ? ch - 'A' + 10 : -1;

    private static bool IsIdentStart(char ch) => char.IsLetter(ch) || ch == '_';

    private static bool IsIdentPart(char ch) => char.IsLetterOrDigit(ch) || ch == '_';

    private static bool IsLineBreak(char ch) => ch == '\r' || ch == '\n' || ch == '\u0085' || ch == '\u2028' || ch == '\u2029';

    // skips whitespace and comments, returns true if there were any
    private bool SkipTrivia()
    {
        int start = _position;
        while (_position < _size)
        {
            var ch = _text[_position];
            if (char.IsWhiteSpace(ch) || ch == '\uFEFF')
            {
                _position++;
            }
            else if (ch == '/' && Peek(1) == '/')
            {
                // The line break is left for the whitespace branch, which takes it into the same
                // trivia token.
                while (_position < _size && !IsLineBreak(_text[_position]))
                    _position++;
            }
            else if (ch == '/' && Peek(1) == '*')
            {
                int commentStart = _position;
                _position += 2;
                while (_position < _size && !(_text[_position] == '*' && Peek(1) == '/'))
                    _position++;

                if (_position < _size)
                {
                    _position += 2;
                }
                else
                {
                    Error(commentStart, "cs3");
                }
            }
            else
            {
                break;
            }
        }

        return _position > start;
    }

    private void ReadIdent(LexerToken token, int start)
    {
        int pos = _position;
        bool verbatim = _text[_position] == '@';
        if (verbatim)
            _position++;

        int nameStart = _position;
        while (_position < _size && IsIdentPart(_text[_position]))
            _position++;

        var span = new CharSpan(_text, nameStart, _position - nameStart);
        // Only names starting with an ASCII char are looked up, and @name is never a keyword.
        // span[0] exists because the caller checked for an ident start here.
        var keyword = !verbatim && span[0] < 128 ? Keywords.Find(span, true) : null;
        if (keyword != null)
            token.SetKeyword(pos, _position - start, span, keyword);
        else
            token.Set(TokenKind.Ident, pos, _position - start, span);
    }

    private object ReadNumber()
    {
        int start = _position;
        bool error = false;
        object value;

        if (_text[_position] == '0' && (Peek(1) == 'x' || Peek(1) == 'X' || Peek(1) == 'b' || Peek(1) == 'B'))
        {
            int bits = Peek(1) == 'x' || Peek(1) == 'X' ? 4 : 1;
            _position += 2;

            ulong n = 0;
            int digits = 0;
            bool overflow = false;
            while (_position < _size)
            {
                var ch = _text[_position];
                // A '_' passes the range check as digit 0 and is then skipped without changing the
                // value.
                int d = ch == '_' ? 0 : HexValue(ch);
                if (d < 0 || d >= 1 << bits)
                    break;

                _position++;
                if (ch == '_')
                    continue;

                // Before shifting, the top bits must be zero or they would be lost. Example:
                // 0x1_0000_0000_0000_0000 has n = 0x1000000000000000 before its 17th digit, and n
                // >> 60 is 1. Leading zeros never overflow because n stays 0.
                if (n >> (64 - bits) != 0)
                    overflow = true;
                n = n << bits | (uint)d;
                digits++;
            }

            // "0x" with no digits is an error. The value becomes 0 and cs4 is reported below.
            error = digits == 0;
            value = GetInteger(n, ReadIntegerSuffix(), overflow || error);
            if (overflow)
                Error(start, "cs5");
        }
        else
        {
            bool real = false;
            SkipDigits();

            // A '.' is part of the number only before a digit, so "1.ToString()" lexes as 1, '.',
            // ToString.
            if (_position < _size && _text[_position] == '.' && IsDigit(Peek(1)))
            {
                real = true;
                _position++;
                SkipDigits();
            }

            if (_position < _size && (_text[_position] == 'e' || _text[_position] == 'E'))
            {
                real = true;
                _position++;
                if (_position < _size && (_text[_position] == '+' || _text[_position] == '-'))
                    _position++;

                // An exponent needs at least one digit, so "1e" and "1e+" give cs4.
                error = _position >= _size || !IsDigit(_text[_position]);
                SkipDigits();
            }

            var text = _text.Substring(start, _position - start).Replace("_", "");
            var suffix = _position < _size ? char.ToLowerInvariant(_text[_position]) : '\0';

            // A real suffix also applies to an integer body: "1f" is a float and "2m" is a
            // decimal.
            if (suffix == 'f' || suffix == 'd' || suffix == 'm')
            {
                _position++;
                value = GetReal(text, suffix, error, start);
            }
            else if (real)
            {
                value = GetReal(text, 'd', error, start);
            }
            else
            {
                ulong n = 0;
                // Only digits are left in the text here, so a failed parse means the value is
                // above ulong.MaxValue, e.g. 18446744073709551616.
                bool overflow = !ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out n);
                value = GetInteger(n, ReadIntegerSuffix(), overflow);
                if (overflow)
                    Error(start, "cs5");
            }
        }

        // letters or digits right after the number: "12ab", "0x", "1e"
        if (_position < _size && IsIdentPart(_text[_position]) || error)
        {
            while (_position < _size && IsIdentPart(_text[_position]))
                _position++;
            Error(start, "cs4");
        }

        return value;
    }

    private void SkipDigits()
    {
        while (_position < _size && (IsDigit(_text[_position]) || _text[_position] == '_'))
            _position++;
    }

    // reads u, l, ul, lu in any case; returns "", "u", "l" or "ul"
    private string ReadIntegerSuffix()
    {
        bool u = false, l = false;
        while (_position < _size)
        {
            var ch = char.ToLowerInvariant(_text[_position]);
            // Each of u and l is taken at most once, in either order. In "1ll" the second l ends
            // the suffix and then gives cs4.
            if (ch == 'u' && !u)
                u = true;
            else if (ch == 'l' && !l)
                l = true;
            else
                break;
            _position++;
        }

        return (u ? "u" : "") + (l ? "l" : "");
    }

    // C# integer literal type: the first of the suffix's types that holds the value
    private object GetInteger(ulong n, string suffix, bool error)
    {
        if (error)
            return 0;

        // No suffix tries int, uint, long, ulong in turn; "u" tries uint, ulong; "l" tries long,
        // ulong; "ul" is always ulong. Example: 3000000000 is a uint, 3000000000L a long,
        // 0xFFFFFFFFFFFFFFFF a ulong.
        if (suffix == "" && n <= int.MaxValue)
            return (int)n;
        if ((suffix == "" || suffix == "u") && n <= uint.MaxValue)
            return (uint)n;
        if ((suffix == "" || suffix == "l") && n <= long.MaxValue)
            return (long)n;
        return n;
    }

    private object GetReal(string text, char suffix, bool error, int start)
    {
        if (!error)
        {
            var style = NumberStyles.Float;
            var culture = CultureInfo.InvariantCulture;
            switch (suffix)
            {
                case 'f':
                    // A value too large for the type can parse as infinity, and that is reported
                    // as out of range too.
                    if (float.TryParse(text, style, culture, out var f) && !float.IsInfinity(f))
                        return f;
                    break;

                case 'd':
                    if (double.TryParse(text, style, culture, out var d) && !double.IsInfinity(d))
                        return d;
                    break;

                case 'm':
                    if (decimal.TryParse(text, style, culture, out var m))
                        return m;
                    break;
            }

            Error(start, "cs6");
        }

        // An error still yields a zero of the suffix's type, so the value type matches the
        // literal.
        return suffix == 'f' ? 0f : suffix == 'm' ? 0m : (object)0d;
    }

    private string ReadString()
    {
        int start = _position;
        var sb = new StringBuilder();
        _position++;

        while (true)
        {
            // A regular string cannot contain a line break. An unterminated string reports cs1 at
            // its opening quote, keeps what was read, and leaves the break for the next token.
            if (_position >= _size || IsLineBreak(_text[_position]))
            {
                Error(start, "cs1");
                break;
            }

            var ch = _text[_position];
            if (ch == '"')
            {
                _position++;
                break;
            }

            if (ch == '\\')
                ReadEscape(sb);
            else
            {
                sb.Append(ch);
                _position++;
            }
        }

        return sb.ToString();
    }

    private string ReadVerbatimString()
    {
        int start = _position;
        var sb = new StringBuilder();
        _position += 2;

        while (true)
        {
            if (_position >= _size)
            {
                Error(start, "cs1");
                break;
            }

            var ch = _text[_position++];
            if (ch == '"')
            {
                // Inside a verbatim string "" stands for one quote, and a single quote ends the
                // string.
                if (_position >= _size || _text[_position] != '"')
                    break;
                _position++;
            }

            sb.Append(ch);
        }

        return sb.ToString();
    }

    private char ReadCharLiteral()
    {
        int start = _position;
        var sb = new StringBuilder();
        _position++;

        // All chars up to the closing quote are collected, so 'ab' is one token with cs8 rather
        // than an unterminated literal.
        while (_position < _size && _text[_position] != '\'' && !IsLineBreak(_text[_position]))
        {
            if (_text[_position] == '\\')
                ReadEscape(sb);
            else
                sb.Append(_text[_position++]);
        }

        if (_position < _size && _text[_position] == '\'')
        {
            _position++;
            if (sb.Length != 1)
                Error(start, "cs8");
        }
        else
        {
            Error(start, "cs2");
        }

        // Only the first char is kept, and '' gives '\0' with cs8. A \U escape above 0xFFFF yields
        // two chars and so also gives cs8.
        return sb.Length > 0 ? sb[0] : '\0';
    }

    // reads an escape sequence starting at '\'
    private void ReadEscape(StringBuilder sb)
    {
        int start = _position;
        _position++;
        var ch = _position < _size ? _text[_position] : '\0';

        switch (ch)
        {
            case '\'':
            case '"':
            case '\\': sb.Append(ch); break;
            case '0': sb.Append('\0'); break;
            case 'a': sb.Append('\a'); break;
            case 'b': sb.Append('\b'); break;
            case 'f': sb.Append('\f'); break;
            case 'n': sb.Append('\n'); break;
            case 'r': sb.Append('\r'); break;
            case 't': sb.Append('\t'); break;
            case 'v': sb.Append('\v'); break;

            case 'x':
            case 'u':
            case 'U':
                _position++;
                int n = 0, digits = 0, max = ch == 'x' ? 4 : ch == 'u' ? 4 : 8;
                while (digits < max && _position < _size && HexValue(_text[_position]) >= 0)
                {
                    n = n * 16 + HexValue(_text[_position]);
                    _position++;
                    digits++;
                }

                // With eight digits n can pass int.MaxValue and become negative. The uint cast
                // makes it compare as large, so \UFFFFFFFF is rejected. On error nothing is
                // appended.
                if (digits == 0 || ch != 'x' && digits != max || (uint)n > 0x10FFFF)
                    Error(start, "cs7");
                else if (n <= 0xFFFF)
                    sb.Append((char)n);
                else
                    sb.Append(char.ConvertFromUtf32(n));
                // The position is already past the digits, so the final increment below must be
                // skipped.
                return;

            default:
                Error(start, "cs7");
                // At the end or before a line break nothing is consumed, so the caller sees it and
                // reports the literal as unterminated. Otherwise the unknown char is kept as
                // itself.
                if (_position >= _size || IsLineBreak(ch))
                    return;
                sb.Append(ch);
                break;
        }

        _position++;
    }
}
