/*
 * Looks up D&D 5e monsters on a Roll20-style compendium site from the command line and prints the
 * results one per line. The first argument picks the mode. "LIST" in any case gathers names from
 * an exact-name probe plus one keyword search per remaining word, then sorts them. Any other mode
 * fetches one monster page and prints its stats as KEY=value lines. Every lookup returns an empty
 * list on any exception, so a network or parse failure prints nothing instead of crashing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;

namespace ZenraTec
{
    class Program
    {
        /// <summary>
        /// An unset variable falls back to the public site. Paths are appended with their own
        /// leading slash, so a value with a trailing slash gives a double slash.
        /// </summary>
        static readonly string Site = Environment.GetEnvironmentVariable("ROLL20_URL") ?? "https://roll20.net";

        static void Main(string[] args)
        {
            // With no arguments this throws. The remaining words, joined by spaces, form the name,
            // so "Adult Red Dragon" stays one name.
            string mode = args[0];
            args = args.Skip(1).ToArray();
            string name = string.Join(" ", args);
            List<string> results = new List<string>();

            if (mode.ToUpper() == "LIST")
            {
                results.AddRange(SeekByExactName(name));
                // Each word is searched on its own, so "red dragon" queries "red" and then
                // "dragon".
                foreach (string part in args)
                {
                    results.AddRange(SeekByKeyword(part));
                }
                if (results.Count > 0)
                {
                    if (results.Count > 1)
                    {
                        // Only the first two entries are compared, before sorting. This drops the
                        // exact-name hit at index 0 when the first keyword result repeats it.
                        // Other repeats stay in the list.
                        if (results[0] == results[1]) { results.RemoveAt(0); }
                    }
                    results.Sort();
                }
            }
            else
            {
                results.AddRange(SeekMonsterStats(name));
            }

            foreach (string part in results)
            {
                Console.WriteLine(part);
            }
        }

        static IEnumerable<string> SeekByExactName(string name)
        {
            // The name goes unencoded into both the path and the fragment.
            string url = Site + "/compendium/dnd5e/Monsters:" + name + "/#h-" + name;
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The page body is ignored; a successful download is the only test. Any
                    // failure, such as a 404, lands in the catch and yields no name.
                    client.DownloadString(url);
                    return new List<string>() { name };
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        static IEnumerable<string> SeekByKeyword(string keyword)
        {
            string url = Site + "/compendium/compendium/whichone/dnd5e/" + keyword;
            try
            {
                List<string> result = new List<string>();
                using (WebClient client = new WebClient())
                {
                    string htmlDoc = client.DownloadString(url);

                    htmlDoc = WebUtility.HtmlDecode(htmlDoc);
                    // Keeps only the text between the list intro and the footer. If either marker
                    // is missing, IndexOf returns -1, Substring throws, and the outer catch
                    // returns an empty list.
                    htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("from the list below."));
                    htmlDoc = htmlDoc.Substring(0, htmlDoc.IndexOf("container globalfooter"));

                    try
                    {
                        // The loop has no exit test. It stops when a missing marker makes
                        // Substring throw, and the inner catch keeps the names collected so far.
                        while (true)
                        {
                            // In each entry, the link text after "'>" up to "</a>" is the name.
                            // The next line after "</strong>" is the category, and only
                            // "(Monsters)" entries are kept.
                            htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("'>") + 2);
                            string name = htmlDoc.Substring(0, htmlDoc.IndexOf("</a>"));
                            // 10 is the length of "</strong>\n", so the category line starts right
                            // after it.
                            htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("</strong>\n") + 10);
                            string category = htmlDoc.Substring(0, htmlDoc.IndexOf("\n"));
                            if (category == "(Monsters)")
                            {
                                result.Add(name);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return result;
                }
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        static IEnumerable<string> SeekMonsterStats(string name)
        {
            string url = Site + "/compendium/dnd5e/Monsters:" + name + "/#h-" + name;
            try
            {
                List<string> result = new List<string>();
                using (WebClient client = new WebClient())
                {
                    string htmlDoc = client.DownloadString(url);
                    // A page without the attributes block produces a single ERROR line instead of
                    // stats.
                    if (htmlDoc.Contains("\"attributes\":"))
                    {
                        // Each added offset equals its marker's length. For example, "\"HP\":\""
                        // is 6 characters, so the value starts just after the opening quote. Each
                        // search runs on what is left after the previous match, so the fields must
                        // appear in this order.
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"attributes\":") + 13);
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"HP\":\"") + 6);
                        // HP is cut at the first space, so "45 (6d10+12)" becomes "45".
                        result.Add("HP=" + htmlDoc.Substring(0, htmlDoc.IndexOf(" ")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"AC\":\"") + 6);
                        string ac = htmlDoc.Substring(0, htmlDoc.IndexOf("\""));
                        // A parenthetical is dropped, so "17 (natural armor)" becomes "17".
                        if (ac.Contains("(")) {  ac = ac.Substring(0, ac.IndexOf("(")).Trim(); }
                        result.Add("AC=" + ac);
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"Speed\":\"") + 9);
                        // Only the first token is kept, so "30 ft., fly 60 ft." becomes "30".
                        result.Add("Speed=" + htmlDoc.Substring(0, htmlDoc.IndexOf(" ")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"STR\":\"") + 7);
                        result.Add("STR=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-STR-mod\":\"") + 16);
                        result.Add("STRMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"DEX\":\"") + 7);
                        result.Add("DEX=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-DEX-mod\":\"") + 16);
                        result.Add("DEXMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"CON\":\"") + 7);
                        result.Add("CON=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-CON-mod\":\"") + 16);
                        result.Add("CONMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"INT\":\"") + 7);
                        result.Add("INT=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-INT-mod\":\"") + 16);
                        result.Add("INTMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"WIS\":\"") + 7);
                        result.Add("WIS=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-WIS-mod\":\"") + 16);
                        result.Add("WISMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"CHA\":\"") + 7);
                        result.Add("CHA=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        htmlDoc = htmlDoc.Substring(htmlDoc.IndexOf("\"data-CHA-mod\":\"") + 16);
                        result.Add("CHAMod=" + htmlDoc.Substring(0, htmlDoc.IndexOf("\"")));
                        return result;
                    }
                    else
                    {
                        return new List<string>() { "ERROR=You do not own the reference book on Roll20 or have not logged in." };
                    }
                }
            }
            catch (Exception)
            {
                // A failure at any field discards the values already parsed.
                return new List<string>();
            }
        }
    }
}
