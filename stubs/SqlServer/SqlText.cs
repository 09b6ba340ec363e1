// Stand-in for SQL Server, used because SQL Server cannot be had here.
// Splits a batch into statements.
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class SqlText
{
    /// <summary>Splits on top-level semicolons, respecting quotes, dollar quotes and comments.</summary>
    public static List<string> Split(string sql)
    {
        // Quoting follows PostgreSQL rules, with dollar quotes and E'' escapes, and square-bracket
        // identifiers are not recognized, so a semicolon inside [ ] splits the statement; SQL
        // Server instead runs the whole batch as one T-SQL unit.
        var list = new List<string>();
        int start = 0, i = 0, n = sql.Length;
        while (i < n)
        {
            char c = sql[i];
            char next = i + 1 < n ? sql[i + 1] : '\0';
            if (c == '\'' || c == '"')
            {
                bool backslash = c == '\'' && i > 0 && (sql[i - 1] == 'E' || sql[i - 1] == 'e') && (i < 2 || !IsIdent(sql[i - 2]));
                for (i++; i < n; i++)
                {
                    if (backslash && sql[i] == '\\') { i++; continue; }
                    if (sql[i] == c) { if (i + 1 < n && sql[i + 1] == c) i++; else { i++; break; } }
                }
            }
            else if (c == '-' && next == '-')
            {
                while (i < n && sql[i] != '\n') i++;
            }
            else if (c == '/' && next == '*')
            {
                int depth = 0;
                do
                {
                    if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                    else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (i < n && depth > 0);
            }
            else if (c == '$' && (i == 0 || !IsIdent(sql[i - 1])) && Regex.Match(sql[i..], @"^\$([A-Za-z_]\w*)?\$") is { Success: true } tag)
            {
                int end = sql.IndexOf(tag.Value, i + tag.Length, StringComparison.Ordinal);
                i = end < 0 ? n : end + tag.Length;
            }
            else if (c == ';')
            {
                Add(list, sql[start..i]);
                start = ++i;
            }
            else i++;
        }
        Add(list, sql[start..]);
        return list;
    }

    static bool IsIdent(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$';

    static void Add(List<string> list, string s)
    {
        if (!string.IsNullOrWhiteSpace(Regex.Replace(s, @"--[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline))) list.Add(s);
    }

    /// <summary>The statement's first keyword, upper-cased, comments skipped.</summary>
    public static string FirstWord(string sql)
    {
        var m = Regex.Match(sql, @"^(\s|--[^\n]*|/\*.*?\*/)*([A-Za-z]+)", RegexOptions.Singleline);
        return m.Success ? m.Groups[2].Value.ToUpperInvariant() : "";
    }

    public static string Isolation(int level) => level switch
    {
        1 => "READ UNCOMMITTED", 2 => "READ COMMITTED", 3 => "REPEATABLE READ", 4 => "SERIALIZABLE", 5 => "REPEATABLE READ", _ => null
    };

    public static string Ident(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";
}
