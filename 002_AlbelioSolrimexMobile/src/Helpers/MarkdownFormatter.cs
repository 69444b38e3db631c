/*
 * Renders text with inline [label](address) links as rich text: GetFormattedString emits plain
 * spans between links and a bold grey span per link whose tap opens the address through the system
 * launcher. ConvertNavLinkToMarkdownLink separately rewrites link=address words into that bracket
 * form.
 */
using System;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;

namespace Albelio.Solrimex.Mobile.Helpers;

public class MarkdownFormatter
{
    public static FormattedString GetFormattedString(string text, double defaultFontSize)
    {
        string startMarker = "[";
        FormattedString formattedString = new FormattedString();
        string remainingText = text;

        // Null or whitespace input returns an empty FormattedString, and a whitespace-only tail
        // after the last link is dropped.
        while (!string.IsNullOrWhiteSpace(remainingText))
        {
            try
            {
                int index = remainingText.IndexOf(startMarker);

                if (index >= 0)
                {
                    if (index > 0)
                    {
                        string normalText = remainingText.Substring(0, index);
                        formattedString.Spans.Add(new Span { Text = normalText });
                    }

                    // Example: "see [site](x.nl) now" gives the span "see ", then "[site](x.nl)"
                    // splits into site and x.nl, leaving " now" for the next pass.
                    remainingText = remainingText.Substring(index);
                    // Without a later ')', endBracket is -1, split[0] throws and the catch below
                    // shows the whole text as one plain span.
                    int endBracket = remainingText.IndexOf(")");
                    var markdownText = remainingText.Substring(0, endBracket + 1);
                    var split = markdownText.Split(new char[] { '[', ']', '(', ')' },
                        StringSplitOptions.RemoveEmptyEntries);
               
                    Span span = new Span
                    {
                        Text = split[0],
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.FromRgb(117, 117, 117),
                    };
                    var gestureRecognizer = new TapGestureRecognizer();
                    gestureRecognizer.Tapped += async (sender, args) =>
                    {
                        var url = split[1].ToLower();
                        if (url.StartsWith(" "))
                        {
                            url = url.Substring(1);
                        }
                        
                        if (!url.StartsWith("http"))
                        {
                            url = "http://" + url;
                        }
                        Console.WriteLine(url);
                        try
                        {
                            await Launcher.Default.OpenAsync(new Uri(url));
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    };

                    span.GestureRecognizers.Add(gestureRecognizer);
                    formattedString.Spans.Add(span);
                    remainingText = remainingText.Substring(endBracket+1);
                }
                else
                {
                    formattedString.Spans.Add(new Span { Text = remainingText });
                    break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { Text = text });
                break;
            }
        }

        return formattedString;
    }
    
    public static string ConvertNavLinkToMarkdownLink(string input)
    {
        var output = input;
        try
        {
            // Example: "go link=site.nl" becomes "go [site.nl](site.nl)", keeping only the text
            // between the first and second '='. Other text, and any input that throws (null
            // included), comes back unchanged.
            if (input.Contains("link="))
            {
                // The space before each line break makes a link at a line end a word of its own
                // for the split, and that space stays in the output.
                input = input.Replace("\r\n", " \r\n");
                input = input.Replace("/]", "]");
                var words = input.Split(' ').ToList<string>();
                for (int i = 0; i < words.Count; i++)
                {
                    if (words[i].Contains("link="))
                    {
                        var split = words[i].Split('=');
                        words[i] = $"[{split[1]}]({split[1]})";
                    }
                }

                output = string.Join(" ", words);
            }
        }
        catch
        {
        }
        return output;
    }
}
