// Part of the FastReport stand-in (the FastReport renderer is not served here): PDFsharp and the
// image export draw characters one after another, left to right, with no text shaping. For the
// paged outputs Arabic text is therefore shaped here (letters replaced by their joined
// presentation forms, lam-alef ligatures) and put in visual order (a simplified bidi: right-to-left
// runs reversed, left-to-right runs such as Latin words and numbers kept as they are).
using System.Text;

namespace FastReport.Engine;

internal static class VisualText
{
    // For U+0621..U+064A: how many presentation forms each letter has in U+FE80.. (1 = isolated
    // only, 2 = isolated and final (joins on the right only), 4 = isolated, final, initial, medial).
    private static readonly Dictionary<char, (char Isolated, int Forms)> Letters = BuildLetters();

    private static Dictionary<char, (char, int)> BuildLetters()
    {
        var counts = new (char First, char Last, int Forms)[]
        {
            ('\u0621', '\u0621', 1), ('\u0622', '\u0625', 2), ('\u0626', '\u0626', 4), ('\u0627', '\u0627', 2),
            ('\u0628', '\u0628', 4), ('\u0629', '\u0629', 2), ('\u062A', '\u062E', 4), ('\u062F', '\u0632', 2),
            ('\u0633', '\u063A', 4), ('\u0641', '\u0647', 4), ('\u0648', '\u0649', 2), ('\u064A', '\u064A', 4),
        };
        var letters = new Dictionary<char, (char, int)>();
        var next = 0xFE80;
        foreach (var (first, last, forms) in counts)
        {
            for (var c = first; c <= last; c++)
            {
                letters[c] = ((char)next, forms);
                next += forms;
            }
        }
        return letters;
    }

    private const char Lam = '\u0644';
    private const char Tatweel = '\u0640';

    private static bool IsTransparent(char c) => c is >= '\u064B' and <= '\u065F' or '\u0670';

    private static bool IsArabic(char c) => c is >= '\u0600' and <= '\u06FF' or >= '\uFB50' and <= '\uFDFF' or >= '\uFE70' and <= '\uFEFF';

    private static bool JoinsLeft(char c) => c == Tatweel || (Letters.TryGetValue(c, out var l) && l.Forms == 4);

    private static bool JoinsRight(char c) => c == Tatweel || (Letters.TryGetValue(c, out var l) && l.Forms >= 2);

    private static char LamAlef(char alef) => alef switch
    {
        '\u0622' => '\uFEF5',
        '\u0623' => '\uFEF7',
        '\u0625' => '\uFEF9',
        '\u0627' => '\uFEFB',
        _ => '\0'
    };

    /// <summary>Text as it is drawn: shaped, then in visual order.</summary>
    public static string ToVisual(string text, bool rightToLeft)
        => HasArabic(text) ? Reorder(Shape(text), rightToLeft) : text;

    /// <summary>Shaped text in logical order, as measured for line wrapping.</summary>
    public static string ForMeasure(string text) => HasArabic(text) ? Shape(text) : text;

    private static bool HasArabic(string text)
    {
        foreach (var c in text)
            if (IsArabic(c))
                return true;
        return false;
    }

    private static int PreviousLetter(string text, int index)
    {
        for (var i = index - 1; i >= 0; i--)
            if (!IsTransparent(text[i]))
                return i;
        return -1;
    }

    private static int NextLetter(string text, int index)
    {
        for (var i = index + 1; i < text.Length; i++)
            if (!IsTransparent(text[i]))
                return i;
        return -1;
    }

    private static string Shape(string text)
    {
        var shaped = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (!Letters.TryGetValue(c, out var letter))
            {
                shaped.Append(c);
                continue;
            }

            var previous = PreviousLetter(text, i);
            var joinsPrevious = previous >= 0 && JoinsLeft(text[previous]) && JoinsRight(c);
            var next = NextLetter(text, i);

            if (c == Lam && next >= 0 && LamAlef(text[next]) != '\0')
            {
                // Lam followed by alef is drawn as one ligature, which never joins on its left.
                shaped.Append((char)(LamAlef(text[next]) + (joinsPrevious ? 1 : 0)));
                for (var j = i + 1; j < next; j++)
                    shaped.Append(text[j]);
                i = next;
                continue;
            }

            var joinsNext = next >= 0 && JoinsLeft(c) && JoinsRight(text[next]);
            var offset = (joinsPrevious, joinsNext) switch
            {
                (true, true) => 3,
                (true, false) => 1,
                (false, true) => 2,
                _ => 0
            };
            if (offset >= letter.Forms)
                offset = joinsPrevious ? 1 : 0;
            shaped.Append((char)(letter.Isolated + offset));
        }
        return shaped.ToString();
    }

    private enum Direction { Left, Right, Neutral }

    private static Direction Classify(char c)
    {
        // Arabic-Indic digits and the Arabic decimal, thousands and percent signs read left to right.
        if (c is >= '\u0660' and <= '\u066C')
            return Direction.Left;
        if (IsArabic(c))
            return Direction.Right;
        return char.IsLetterOrDigit(c) ? Direction.Left : Direction.Neutral;
    }

    private static string Reorder(string text, bool rightToLeft)
    {
        var classes = text.Select(Classify).ToArray();
        var paragraph = rightToLeft ? Direction.Right : (classes.FirstOrDefault(d => d != Direction.Neutral) is var first && first == Direction.Right ? Direction.Right : Direction.Left);

        // A neutral between two strong characters of the same direction takes that direction,
        // otherwise the paragraph's.
        var resolved = new Direction[classes.Length];
        for (var i = 0; i < classes.Length; i++)
        {
            if (classes[i] != Direction.Neutral)
            {
                resolved[i] = classes[i];
                continue;
            }
            var before = Direction.Neutral;
            for (var j = i - 1; j >= 0 && before == Direction.Neutral; j--)
                before = classes[j];
            var after = Direction.Neutral;
            for (var j = i + 1; j < classes.Length && after == Direction.Neutral; j++)
                after = classes[j];
            resolved[i] = before == after && before != Direction.Neutral ? before : paragraph;
        }

        var runs = new List<(Direction Direction, string Text)>();
        var start = 0;
        for (var i = 1; i <= text.Length; i++)
        {
            if (i < text.Length && resolved[i] == resolved[start])
                continue;
            var run = text[start..i];
            if (resolved[start] == Direction.Right)
                run = new string(run.Reverse().Select(Mirror).ToArray());
            runs.Add((resolved[start], run));
            start = i;
        }
        if (paragraph == Direction.Right)
            runs.Reverse();
        return string.Concat(runs.Select(r => r.Text));
    }

    private static char Mirror(char c) => c switch
    {
        '(' => ')',
        ')' => '(',
        '[' => ']',
        ']' => '[',
        '<' => '>',
        '>' => '<',
        '{' => '}',
        '}' => '{',
        _ => c
    };
}
