// The archive site's replacement: a small server in place of http://www.istartedsomething.com/bingimages/, the
// archive of daily pictures that the app reads, which can't be reached from here and has no copy to be had.
// The app reaches it through the proxy setting (http_proxy=http://127.0.0.1:5080), so requests arrive with the
// site's full address; only that host is answered. Each picture is made from its name.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using SkiaSharp;

namespace ArchiveServer
{
    public static class ArchiveSite
    {
        const string Host = "www.istartedsomething.com";
        static readonly string[] Markets = { "us", "uk", "de", "jp" };
        static readonly DateTime FirstDay = new DateTime(2009, 6, 1);

        // --port N (5080 if not given)
        public static void Main(string[] args)
        {
            Start(args).WaitForShutdown();
        }

        public static WebApplication Start(string[] args)
        {
            WebApplication app = WebApplication.CreateBuilder(args).Build();
            app.Urls.Add("http://127.0.0.1:" + (app.Configuration["port"] ?? "5080"));
            app.Use(async (context, next) =>
            {
                if (context.Request.Host.Host == Host)
                    await next();
                else
                    context.Response.StatusCode = 404;
            });
            app.MapGet("/bingimages/", (int m, int y, int? d) => Results.Content(MonthPage(m, y, d), "text/html"));
            app.MapGet("/bingimages/resize.php", (string i, int w) => Picture(i, w));
            app.Start();
            return app;
        }

        // The first table lists the month's pictures, each day up to d (or the month's end) within the archive's
        // days, a link per market; a link to the archive's first picture stands after it.
        static string MonthPage(int month, int year, int? lastDay)
        {
            var html = new StringBuilder("<html><body><h1>Bing images</h1>\n<table><tr><td>\n");
            for (int day = 1; day <= Math.Min(lastDay ?? 31, DateTime.DaysInMonth(year, month)); day++)
            {
                DateTime date = new DateTime(year, month, day);
                if (date < FirstDay || date > DateTime.Today)
                    continue;
                foreach (string market in Markets)
                {
                    string code = date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "-" + market;
                    string text = "Picture of " + date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) + ", " + market.ToUpperInvariant();
                    html.Append("<a href=\"#" + code + "\" title=\"" + text + " &copy; Archive replacement\">");
                    html.Append("<img src=\"resize.php?i=" + code + ".jpg&w=120\" alt=\"" + text + "\" /></a>\n");
                }
            }
            return html.Append("</td></tr></table>\n<p><a href=\"#20090601-us\">The first picture</a></p></body></html>").ToString();
        }

        // NAME is YYYYMMDD-MARKET.jpg; the picture is 1366 x 768 scaled to width w, its colours following the
        // day and the market.
        static IResult Picture(string name, int width)
        {
            string[] parts = name.Split('-', '.');
            DateTime date;
            if (parts.Length != 3 || parts[2] != "jpg" || !Markets.Contains(parts[1]) || width < 1 || width > 1366
                || !DateTime.TryParseExact(parts[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || date < FirstDay || date > DateTime.Today)
                return Results.NotFound();

            int height = (width * 768 + 683) / 1366;
            using (var bitmap = new SKBitmap(width, height))
            {
                using (var canvas = new SKCanvas(bitmap))
                using (var paint = new SKPaint())
                {
                    SKColor sky = SKColor.FromHsl(date.DayOfYear * 360f / 366, 60, 60);
                    SKColor ground = SKColor.FromHsl(Array.IndexOf(Markets, parts[1]) * 90 + date.Year % 90, 50, 30);
                    paint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, height), new[] { sky, ground }, SKShaderTileMode.Clamp);
                    canvas.DrawRect(0, 0, width, height, paint);
                }
                return Results.File(bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray(), "image/jpeg");
            }
        }
    }
}
