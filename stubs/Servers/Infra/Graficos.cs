// Stand-in for the company's API and the Correios site: drawing of PNG images (product pictures,
// captcha images) with a 5x7 bitmap font, and a small PDF writer for the order PDF.
using System.IO.Compression;
using System.Text;

namespace Servers.Infra;

public class Imagem
{
    public readonly int Largura, Altura;
    private readonly byte[] Px;

    public Imagem(int pLargura, int pAltura, (byte R, byte G, byte B) pFundo)
    {
        Largura = Math.Max(1, pLargura); Altura = Math.Max(1, pAltura);
        Px = new byte[Largura * Altura * 3];
        for (int i = 0; i < Px.Length; i += 3) { Px[i] = pFundo.R; Px[i + 1] = pFundo.G; Px[i + 2] = pFundo.B; }
    }

    public void Ponto(int x, int y, (byte R, byte G, byte B) c)
    {
        if (x < 0 || y < 0 || x >= Largura || y >= Altura) return;
        int i = (y * Largura + x) * 3;
        Px[i] = c.R; Px[i + 1] = c.G; Px[i + 2] = c.B;
    }

    public void Retangulo(int x, int y, int w, int h, (byte, byte, byte) c)
    {
        for (int j = y; j < y + h; j++)
            for (int i = x; i < x + w; i++) Ponto(i, j, c);
    }

    public void Linha(int x0, int y0, int x1, int y1, (byte, byte, byte) c)
    {
        int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx + dy;
        while (true)
        {
            Ponto(x0, y0, c);
            if (x0 == x1 && y0 == y1) break;
            int e2 = 2 * err;
            if (e2 >= dy) { err += dy; x0 += sx; }
            if (e2 <= dx) { err += dx; y0 += sy; }
        }
    }

    /// <summary>Draws a character of the 5x7 font, each dot a square of pEscala pixels.</summary>
    public void Caractere(char ch, int x, int y, int pEscala, (byte, byte, byte) c)
    {
        byte[] g = Fonte.Glifo(ch);
        for (int lin = 0; lin < 7; lin++)
            for (int col = 0; col < 5; col++)
                if ((g[lin] & (0x10 >> col)) != 0)
                    Retangulo(x + col * pEscala, y + lin * pEscala, pEscala, pEscala, c);
    }

    public void Texto(string s, int x, int y, int pEscala, (byte, byte, byte) c)
    {
        foreach (char ch in s) { Caractere(ch, x, y, pEscala, c); x += 6 * pEscala; }
    }

    public byte[] Png()
    {
        using var ms = new MemoryStream();
        ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        EscreverInt(ihdr, 0, Largura); EscreverInt(ihdr, 4, Altura);
        ihdr[8] = 8; ihdr[9] = 2; // 8 bits, RGB
        Bloco(ms, "IHDR", ihdr);
        using (var dados = new MemoryStream())
        {
            using (var z = new ZLibStream(dados, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < Altura; y++)
                {
                    z.WriteByte(0);
                    z.Write(Px, y * Largura * 3, Largura * 3);
                }
            }
            Bloco(ms, "IDAT", dados.ToArray());
        }
        Bloco(ms, "IEND", Array.Empty<byte>());
        return ms.ToArray();
    }

    private static void EscreverInt(byte[] b, int pos, int v)
    {
        b[pos] = (byte)(v >> 24); b[pos + 1] = (byte)(v >> 16); b[pos + 2] = (byte)(v >> 8); b[pos + 3] = (byte)v;
    }

    private static void Bloco(Stream s, string tipo, byte[] dados)
    {
        var tam = new byte[4]; EscreverInt(tam, 0, dados.Length);
        s.Write(tam);
        byte[] t = Encoding.ASCII.GetBytes(tipo);
        s.Write(t); s.Write(dados);
        uint crc = Crc32(t, 0xFFFFFFFF);
        crc = Crc32(dados, crc) ^ 0xFFFFFFFF;
        var c = new byte[4]; EscreverInt(c, 0, (int)crc);
        s.Write(c);
    }

    private static uint[] TabelaCrc;
    private static uint Crc32(byte[] b, uint crc)
    {
        if (TabelaCrc == null)
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            TabelaCrc = t;
        }
        foreach (byte x in b) crc = TabelaCrc[(crc ^ x) & 0xFF] ^ (crc >> 8);
        return crc;
    }

    public static (byte R, byte G, byte B) Cor(string hex)
    {
        hex = (hex ?? "").TrimStart('#');
        if (hex.Length != 6) return (200, 200, 200);
        return (Convert.ToByte(hex[..2], 16), Convert.ToByte(hex[2..4], 16), Convert.ToByte(hex[4..], 16));
    }

    /// <summary>A picture of pLargura pixels (4:3) with a coloured background and a centred caption.</summary>
    public static byte[] Figura(string pCorHex, string pLegenda, int pLargura)
    {
        pLargura = Math.Clamp(pLargura, 16, 1280);
        int altura = pLargura * 3 / 4;
        var fundo = Cor(pCorHex);
        var img = new Imagem(pLargura, altura, fundo);
        bool escuro = fundo.R * 299 + fundo.G * 587 + fundo.B * 114 < 128000;
        var tinta = escuro ? ((byte)255, (byte)255, (byte)255) : ((byte)20, (byte)20, (byte)20);
        string legenda = (pLegenda ?? "").ToUpperInvariant();
        int escala = Math.Max(1, pLargura * 8 / 10 / Math.Max(1, legenda.Length * 6));
        escala = Math.Min(escala, Math.Max(1, altura / 12));
        int w = legenda.Length * 6 * escala, h = 7 * escala;
        img.Texto(legenda, (pLargura - w) / 2, (altura - h) / 2, escala, tinta);
        int borda = Math.Max(1, pLargura / 80);
        img.Retangulo(0, 0, pLargura, borda, tinta); img.Retangulo(0, altura - borda, pLargura, borda, tinta);
        return img.Png();
    }

    /// <summary>A captcha picture: the text with jitter, noise dots and lines.</summary>
    public static byte[] Captcha(string pTexto, Random r)
    {
        const int esc = 4;
        var img = new Imagem(pTexto.Length * 6 * esc + 24, 7 * esc + 24, (240, 240, 235));
        for (int i = 0; i < 6; i++)
            img.Linha(r.Next(img.Largura), r.Next(img.Altura), r.Next(img.Largura), r.Next(img.Altura),
                ((byte)r.Next(120, 200), (byte)r.Next(120, 200), (byte)r.Next(120, 200)));
        int x = 12;
        foreach (char ch in pTexto)
        {
            img.Caractere(ch, x, 12 + r.Next(-5, 6), esc, ((byte)r.Next(0, 110), (byte)r.Next(0, 110), (byte)r.Next(0, 110)));
            x += 6 * esc;
        }
        for (int i = 0; i < img.Largura * img.Altura / 25; i++)
            img.Ponto(r.Next(img.Largura), r.Next(img.Altura), ((byte)r.Next(256), (byte)r.Next(256), (byte)r.Next(256)));
        return img.Png();
    }
}

/// <summary>5x7 dot font: 7 rows per glyph, 5 bits per row (bit 4 = left column).</summary>
public static class Fonte
{
    private static readonly Dictionary<char, byte[]> Glifos = new();

    static Fonte()
    {
        const string tabela =
            "0:0E1113151911 0E|1:040C040404040E|2:0E110102040 81F|3:1F020402011 10E|4:02060A121F0202|5:1F101E0101110E|" +
            "6:0608101E11110E|7:1F010204080808|8:0E11110E11110E|9:0E11110F01020C|A:0E11111F111111|B:1E11111E11111E|" +
            "C:0E11101010110E|D:1C121111 11121C|E:1F10101E10101F|F:1F10101E101010|G:0E1110171111 0F|H:1111111F111111|" +
            "I:0E04040404040E|J:0702020202120C|K:11121418141211|L:1010101010101F|M:111B1515111111|N:11111915131111|" +
            "O:0E11111111110E|P:1E11111E101010|Q:0E11111115120D|R:1E11111E141211|S:0F10100E01011E|T:1F040404040404|" +
            "U:1111111111110E|V:11111111110A04|W:1111111515150A|X:11110A040A1111|Y:1111110A040404|Z:1F01020408101F|" +
            "-:0000001F000000|.:00000000000C0C|,:000000000C0408|;:000C0C000C0408|/:00010204081000|%:18190204081303|" +
            "$:040F140E051E04|(:02040808080402|):08040202020408|#:0A0A1F0A1F0A0A|+:0004041F040400|=:00001F001F0000";
        foreach (string item in tabela.Split('|'))
        {
            string hex = item[2..].Replace(" ", "");
            var g = new byte[7];
            for (int i = 0; i < 7; i++) g[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            Glifos[item[0]] = g;
        }
        Glifos[':'] = new byte[] { 0, 0x0C, 0x0C, 0, 0x0C, 0x0C, 0 };
        Glifos[' '] = new byte[7];
    }

    public static byte[] Glifo(char c)
    {
        c = char.ToUpperInvariant(RemoverAcento(c));
        return Glifos.TryGetValue(c, out var g) ? g : Glifos['-'];
    }

    private static char RemoverAcento(char c)
    {
        string d = c.ToString().Normalize(NormalizationForm.FormD);
        return d.Length > 0 ? d[0] : c;
    }
}

/// <summary>A minimal PDF 1.4 writer: pages of Helvetica text lines (Latin-1).</summary>
public class Pdf
{
    private readonly List<List<(float X, float Y, float Tam, bool Negrito, string Texto)>> Paginas = new();
    private List<(float, float, float, bool, string)> Atual;
    private float Y;
    public const float AlturaPagina = 842, LarguraPagina = 595, Margem = 40;

    public Pdf() { NovaPagina(); }

    public void NovaPagina()
    {
        Atual = new(); Paginas.Add(Atual); Y = AlturaPagina - Margem;
    }

    public void Linha(string pTexto, float pTamanho = 10, bool pNegrito = false, float pX = Margem)
    {
        if (Y < Margem + pTamanho) NovaPagina();
        Y -= pTamanho + 4;
        Atual.Add((pX, Y, pTamanho, pNegrito, pTexto ?? ""));
    }

    /// <summary>Writes texts in columns on one line (x positions in points).</summary>
    public void Colunas(float pTamanho, bool pNegrito, params (float X, string Texto)[] pColunas)
    {
        if (Y < Margem + pTamanho) NovaPagina();
        Y -= pTamanho + 4;
        foreach (var c in pColunas) Atual.Add((c.X, Y, pTamanho, pNegrito, c.Texto ?? ""));
    }

    public void Espaco(float p = 6) { Y -= p; }

    public byte[] Gerar()
    {
        var objs = new List<byte[]>();
        var latin = Encoding.Latin1;
        // 1 catalog, 2 pages, 3 font, 4 bold font, then (content, page) per page
        int n = Paginas.Count;
        var kids = string.Join(" ", Enumerable.Range(0, n).Select(i => $"{6 + i * 2} 0 R"));
        objs.Add(latin.GetBytes("<< /Type /Catalog /Pages 2 0 R >>"));
        objs.Add(latin.GetBytes($"<< /Type /Pages /Kids [{kids}] /Count {n} >>"));
        objs.Add(latin.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"));
        objs.Add(latin.GetBytes("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>"));
        for (int i = 0; i < n; i++)
        {
            var sb = new StringBuilder();
            foreach (var t in Paginas[i])
                sb.Append(FormattableString.Invariant($"BT /{(t.Negrito ? "F2" : "F1")} {t.Tam} Tf {t.X} {t.Y} Td ({Escapar(t.Texto)}) Tj ET\n"));
            byte[] conteudo = latin.GetBytes(sb.ToString());
            objs.Add(Concat(latin.GetBytes($"<< /Length {conteudo.Length} >>\nstream\n"), conteudo, latin.GetBytes("\nendstream")));
            objs.Add(latin.GetBytes($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {LarguraPagina} {AlturaPagina}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {5 + i * 2} 0 R >>"));
        }
        using var ms = new MemoryStream();
        void W(string s) { var b = latin.GetBytes(s); ms.Write(b); }
        W("%PDF-1.4\n%\xE2\xE3\xCF\xD3\n");
        var offsets = new List<long>();
        for (int i = 0; i < objs.Count; i++)
        {
            offsets.Add(ms.Position);
            W($"{i + 1} 0 obj\n"); ms.Write(objs[i]); W("\nendobj\n");
        }
        long xref = ms.Position;
        W($"xref\n0 {objs.Count + 1}\n0000000000 65535 f \n");
        foreach (long o in offsets) W(o.ToString("D10") + " 00000 n \n");
        W($"trailer\n<< /Size {objs.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return ms.ToArray();
    }

    private static string Escapar(string s)
    {
        var sb = new StringBuilder();
        foreach (char c in s)
        {
            char ch = c <= 255 ? c : '?';
            if (ch is '(' or ')' or '\\') sb.Append('\\');
            sb.Append(ch);
        }
        return sb.ToString();
    }

    private static byte[] Concat(params byte[][] partes) => partes.SelectMany(p => p).ToArray();
}
