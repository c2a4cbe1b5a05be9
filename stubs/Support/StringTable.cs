// Stand-in for the launcher's hidden string table (Support.StringTable). The real table hides the
// strings that EffectHelper and FtpSession use; they are not decoded here and no plain text takes
// their place. Each entry returns its own name (Text004() returns "Text004"), so the features keyed
// on them (FTP transfers, the theme's text/slide/hover effects, MP4 video, GIF animation, encrypted
// images) do not work. Only the entries that built code calls are here.
namespace Support
{
    internal static class StringTable
    {
        public static string Text004() => "Text004";
        public static string Text005() => "Text005";
        public static string Text006() => "Text006";
        public static string Text007() => "Text007";
        public static string Text008() => "Text008";
        public static string Text009() => "Text009";
        public static string Text010() => "Text010";
        public static string Text011() => "Text011";
        public static string Text012() => "Text012";
        public static string Text013() => "Text013";
        public static string Text014() => "Text014";
        public static string Text015() => "Text015";
        public static string Text016() => "Text016";
        public static string Text017() => "Text017";
        public static string Text018() => "Text018";
        public static string Text019() => "Text019";
        public static string Text020() => "Text020";
        public static string Text021() => "Text021";
        public static string Text022() => "Text022";
        public static string Text023() => "Text023";
        public static string Text024() => "Text024";
        public static string Text025() => "Text025";
        public static string Text026() => "Text026";
        public static string Text027() => "Text027";
        public static string Text028() => "Text028";
        public static string Text029() => "Text029";
        public static string Text030() => "Text030";
        public static string Text031() => "Text031";
        public static string Text032() => "Text032";
        public static string Text033() => "Text033";
        public static string Text034() => "Text034";
        public static string Text035() => "Text035";
        public static string Text036() => "Text036";
        public static string Text037() => "Text037";
        public static string Text039() => "Text039";
        public static string Text040() => "Text040";
        public static string Text041() => "Text041";
        public static string Text042() => "Text042";
        public static string Text043() => "Text043";
        public static string Text044() => "Text044";
        public static string Text045() => "Text045";
        public static string Text046() => "Text046";
        public static string Text047() => "Text047";
        public static string Text048() => "Text048";
        public static string Text049() => "Text049";
        public static string Text050() => "Text050";
        public static string Text051() => "Text051";
        public static string Text052() => "Text052";
        public static string Text053() => "Text053";
        public static string Text054() => "Text054";
        public static string Text055() => "Text055";
        public static string Text056() => "Text056";
        public static string Text057() => "Text057";
        public static string Text088() => "Text088";
        public static string Text090() => "Text090";
        public static string Text091() => "Text091";
        public static string Text168() => "Text168";
        public static string Text253() => "Text253";
        public static string Text254() => "Text254";
        public static string Text269() => "Text269";
        public static string Text270() => "Text270";
        public static string Text271() => "Text271";
        public static string Text272() => "Text272";
        public static string Text273() => "Text273";
        public static string Text274() => "Text274";
        public static string Text275() => "Text275";
        public static string Text276() => "Text276";
        public static string Text277() => "Text277";
        public static string Text278() => "Text278";
        public static string Text279() => "Text279";
    }
}
