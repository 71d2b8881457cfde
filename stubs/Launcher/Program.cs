// The start, as Android does it: creates MainActivity, runs OnCreate and OnResume, prints each page that is shown (and each alert), and on end of standard input pauses and stops the activity.
using System;
using System.Collections.Generic;
using System.Linq;
using Dravoto.SelteNor.Droid;
using Xamarin.Forms;

var activity = new MainActivity();
activity.PageShown += page => Console.WriteLine(Describe(page));
activity.AlertShown += alert => Console.WriteLine($"Alert: {alert.Title} | {alert.Message} | {alert.Accept} | {alert.Cancel}");

activity.Create();
activity.Resume();

while (Console.ReadLine() != null) { }

activity.Pause();
activity.Stop();

static string Describe(Page page)
{
    if (page == null)
        return "Page: (none)";
    var texts = Descendants(page).Select(element => element switch
    {
        Label label => label.Text,
        Button button => button.Text,
        Entry entry => string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text,
        _ => null
    }).Where(text => !string.IsNullOrWhiteSpace(text));
    return $"Page: {page.GetType().Name} \"{page.Title}\"" + string.Concat(texts.Select(text => Environment.NewLine + "  " + text));
}

static IEnumerable<Element> Descendants(Element element) =>
    ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));
