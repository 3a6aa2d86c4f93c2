using System.Collections.Concurrent;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.Htmx.Driver;

/// <summary>
/// The htmx displays: each is an HTML template whose sections {{section}} show the current HTML of
/// a frame, read from a displays file such as displays/displays.json:
/// <code>
/// {"Displays": [{"Name": "scale", "Template": "scale.html",
///                "Frames": [{"TemplateSection": "weight", "FrameName": "live-weight"}]}],
///  "InitialActors": {"live-weight": {"type": "DisplayLiveWeightCommand", ...}}}
/// </code>
/// </summary>
public class Templates
{
    public record Display(string Name, string Template, List<FrameConfiguration> Frames);

    private record DisplaysFile(List<Display> Displays, Dictionary<string, JObject>? InitialActors);

    private readonly List<Display> _displays;
    private readonly Dictionary<string, JObject> _initialActors;
    private readonly ConcurrentDictionary<string, string> _frameHtml = new();

    public Templates(string displaysFile)
    {
        var file = JsonConvert.DeserializeObject<DisplaysFile>(File.ReadAllText(displaysFile))!;
        var folder = Path.GetDirectoryName(Path.GetFullPath(displaysFile))!;
        _displays = file.Displays.Select(d => d with { Template = File.ReadAllText(Path.Combine(folder, d.Template)) }).ToList();
        _initialActors = file.InitialActors ?? [];
    }

    /// <summary>
    /// The commands to start with the client, by name.
    /// </summary>
    public IEnumerable<(string Name, CommandBase Command)> GetInitialActors() =>
        _initialActors.Select(entry => (entry.Key, CommandBase.Parse(0, entry.Value.ToString())));

    public string RenderDisplayMarkup(string displayName)
    {
        var display = _displays.FirstOrDefault(d => d.Name == displayName);
        if (display is null)
        {
            return $"<!DOCTYPE html><html><body><p>No display named '{WebUtility.HtmlEncode(displayName)}'</p></body></html>";
        }

        return display.Frames.Aggregate(display.Template, (html, frame) =>
            html.Replace("{{" + frame.TemplateSection + "}}", FrameElement(frame.FrameName, GetInitialHtml(frame.FrameName), outOfBand: false)));
    }

    public string GetInitialHtml(string frameName) => _frameHtml.GetValueOrDefault(frameName, "");

    public void SetInitialHtml(string frameName, string html) => _frameHtml[frameName] = html;

    public IEnumerable<Display> GetDisplaysContainingFrame(string frameName) =>
        _displays.Where(d => d.Frames.Any(f => f.FrameName == frameName));

    public IEnumerable<FrameConfiguration> GetFrames(string displayName) =>
        _displays.Where(d => d.Name == displayName).SelectMany(d => d.Frames);

    /// <summary>
    /// A frame's element in the page; out of band, htmx swaps it in for the element of the same id.
    /// </summary>
    public static string FrameElement(string frameName, string html, bool outOfBand) =>
        $"<div id=\"frame-{frameName}\"{(outOfBand ? " hx-swap-oob=\"true\"" : "")}>{html}</div>";
}
