/*
 * Pairs a template section with the frame name it renders.
 */
namespace TalneRia.Client.CommandActors.Htmx.Driver
{
    public record FrameConfiguration(string TemplateSection, string FrameName);
}
