using System.Linq.Expressions;

namespace ValmeRex.Data.Repositories;

/// <summary>
/// Search helpers that ignore the spelling variants of Arabic text: the hamza forms of alef, teh
/// marbuta against heh, alef maksura against yeh, tatweel and the short-vowel marks. The same
/// folding runs in memory (<see cref="Fold"/>) and, as nested REPLACE calls, inside SQL filters.
/// </summary>
public static class ArabicSearch
{
    /// <summary>
    /// Each pair replaces the first text with the second; an empty second text removes the first.
    /// </summary>
    private static readonly (string From, string To)[] Foldings =
    [
        ("\u0623", "\u0627"), // alef with hamza above
        ("\u0625", "\u0627"), // alef with hamza below
        ("\u0622", "\u0627"), // alef with madda
        ("\u0671", "\u0627"), // alef wasla
        ("\u0629", "\u0647"), // teh marbuta -> heh
        ("\u0649", "\u064A"), // alef maksura -> yeh
        ("\u0624", "\u0648"), // waw with hamza
        ("\u0626", "\u064A"), // yeh with hamza
        ("\u0640", ""),       // tatweel
        ("\u064B", ""), ("\u064C", ""), ("\u064D", ""), ("\u064E", ""),
        ("\u064F", ""), ("\u0650", ""), ("\u0651", ""), ("\u0652", ""),
    ];

    private static readonly System.Reflection.MethodInfo ReplaceMethod =
        typeof(string).GetMethod(nameof(string.Replace), [typeof(string), typeof(string)])!;
    private static readonly System.Reflection.MethodInfo ToLowerMethod =
        typeof(string).GetMethod(nameof(string.ToLower), Type.EmptyTypes)!;
    private static readonly System.Reflection.MethodInfo ContainsMethod =
        typeof(string).GetMethod(nameof(string.Contains), [typeof(string)])!;

    /// <summary>
    /// Returns the text with the Arabic variants folded and in lower case.
    /// </summary>
    public static string Fold(string value)
    {
        if (string.IsNullOrEmpty(value))
            return string.Empty;

        var folded = value;
        foreach (var (from, to) in Foldings)
            folded = folded.Replace(from, to, StringComparison.Ordinal);
        return folded.ToLowerInvariant();
    }

    /// <summary>
    /// A filter that matches when any of the selected fields, folded, contains the folded term.
    /// Null fields never match. A blank term matches every row.
    /// </summary>
    public static Expression<Func<T, bool>> AnyFieldContains<T>(string? term, params Expression<Func<T, string?>>[] selectors)
    {
        var folded = Fold(term?.Trim() ?? string.Empty);
        if (folded.Length == 0)
            return _ => true;

        var parameter = Expression.Parameter(typeof(T), "x");
        Expression? body = null;
        foreach (var selector in selectors)
        {
            var field = new ParameterReplacer(selector.Parameters[0], parameter).Visit(selector.Body)!;
            Expression foldedField = field;
            foreach (var (from, to) in Foldings)
                foldedField = Expression.Call(foldedField, ReplaceMethod, Expression.Constant(from), Expression.Constant(to));
            foldedField = Expression.Call(foldedField, ToLowerMethod);

            var match = Expression.AndAlso(
                Expression.NotEqual(field, Expression.Constant(null, typeof(string))),
                Expression.Call(foldedField, ContainsMethod, Expression.Constant(folded)));
            body = body == null ? match : Expression.OrElse(body, match);
        }

        return body == null
            ? _ => false
            : Expression.Lambda<Func<T, bool>>(body, parameter);
    }

    /// <summary>
    /// A filter that matches when the selected phone contains the digits of the term, whether the
    /// phone is stored in ASCII, Arabic-Indic or Eastern Arabic-Indic digits. A term without
    /// digits matches nothing.
    /// </summary>
    public static Expression<Func<T, bool>> AnyPhoneContains<T>(string? term, Expression<Func<T, string?>> selector)
    {
        var digits = new string((term ?? string.Empty)
            .Where(char.IsDigit)
            .Select(c => (char)('0' + (int)char.GetNumericValue(c)))
            .ToArray());
        if (digits.Length == 0)
            return _ => false;

        var parameter = Expression.Parameter(typeof(T), "x");
        var field = new ParameterReplacer(selector.Parameters[0], parameter).Visit(selector.Body)!;
        Expression? any = null;
        foreach (var zero in new[] { '0', '\u0660', '\u06F0' })
        {
            var shifted = new string(digits.Select(d => (char)(zero + (d - '0'))).ToArray());
            var contains = Expression.Call(field, ContainsMethod, Expression.Constant(shifted));
            any = any == null ? contains : Expression.OrElse(any, contains);
        }

        var body = Expression.AndAlso(
            Expression.NotEqual(field, Expression.Constant(null, typeof(string))),
            any!);
        return Expression.Lambda<Func<T, bool>>(body, parameter);
    }

    /// <summary>
    /// A filter that matches when either filter matches.
    /// </summary>
    public static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
    {
        var parameter = Expression.Parameter(typeof(T), "x");
        var body = Expression.OrElse(
            new ParameterReplacer(left.Parameters[0], parameter).Visit(left.Body)!,
            new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body)!);
        return Expression.Lambda<Func<T, bool>>(body, parameter);
    }

    private sealed class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
    {
        protected override Expression VisitParameter(ParameterExpression node)
            => node == from ? to : base.VisitParameter(node);
    }
}
