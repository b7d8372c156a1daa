namespace JaldaTo.Utils.Html
{
    public static class HtmlUtil
    {
        /// <summary>A whole page (UTF-8, phone viewport, plain style) around <paramref name="pBody"/> (HTML).</summary>
        public static string PageDefault(string? pBody, string pTitulo = "") =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\">"
            + "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">"
            + (pTitulo.IsEmpty() ? "" : "<title>" + pTitulo.EscapeToHtml() + "</title>")
            + "<style>body{font-family:sans-serif;margin:8px;}table{border-collapse:collapse;width:100%;}"
            + "td,th{border:1px solid #ccc;padding:4px;}.card{border:1px solid #ccc;border-radius:6px;padding:8px;margin:6px 0;}"
            + ".card-title{font-weight:bold;margin-bottom:6px;}</style></head><body>"
            + (pBody ?? "") + "</body></html>";

        /// <summary>A card with a title (text) and a content (HTML).</summary>
        public static string Card(string pTitulo, string? pConteudo) =>
            "<div class=\"card\"><div class=\"card-title\">" + pTitulo.EscapeToHtml() + "</div><div class=\"card-body\">" + (pConteudo ?? "") + "</div></div>";
    }
}
