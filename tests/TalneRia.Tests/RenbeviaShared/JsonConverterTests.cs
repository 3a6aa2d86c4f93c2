using LanguageExt;
using Newtonsoft.Json;
using Renbevia.Shared;
using Renbevia.Shared.JsonConverters;
using Renbevia.Shared.Services;

namespace TalneRia.Tests.RenbeviaShared;

public class JsonConverterTests
{
    public abstract class Shape { }
    public class Circle : Shape { public int Radius { get; set; } }
    public class Box : Shape { public int Width { get; set; } public int Height { get; set; } }

    /// <summary>
    /// The converter from the JsonConverters namespace throws when no registration matches. The
    /// root one below also accepts empty field lists.
    /// </summary>
    private class ShapeConverter : Renbevia.Shared.JsonConverters.AbstractCreationConverter<Shape>
    {
        public ShapeConverter()
        {
            // Field names match regardless of case ("WIDTH"). Box needs both width and height, so
            // {"width":1} alone matches nothing and throws.
            Register<Box>(["width", "height"]);
            Register<Circle>(["radius"]);
        }
    }

    private class RootShapeConverter : Renbevia.Shared.AbstractCreationConverter<Shape>
    {
        public RootShapeConverter()
        {
            Register<Box>(["width"]);
            // An empty field list matches any object, so "{}" becomes a Circle. {"width":1}
            // satisfies both registrations, and the test expects Box.
            Register<Circle>([]);
        }
    }

    /// <summary>
    /// Takes a moment to create, as a converter that does more work there would.
    /// </summary>
    private class SlowRootShapeConverter : RootShapeConverter
    {
        /// <summary>
        /// The sleep widens the gap around creation, so a shared converter mixing up concurrent
        /// reads would show it.
        /// </summary>
        public override Shape Create(Type objectType)
        {
            Thread.Sleep(1);
            return base.Create(objectType);
        }
    }

    /// <summary>
    /// The JsonProperty name is used as the written and read value.
    /// </summary>
    public enum Color { Red, [JsonProperty("dark-blue")] DarkBlue }

    public record Notice(string Data) : ServiceBusMessageBase(Data);

    [Fact]
    public void Creation_converters_pick_the_type_from_the_fields()
    {
        var box = Assert.IsType<Box>(JsonConvert.DeserializeObject<Shape>("{\"WIDTH\":2,\"height\":3}", new ShapeConverter()));
        Assert.Equal((2, 3), (box.Width, box.Height));
        Assert.Equal(4, Assert.IsType<Circle>(JsonConvert.DeserializeObject<Shape>("{\"radius\":4}", new ShapeConverter())).Radius);
        var ex = Assert.Throws<InvalidOperationException>(() => JsonConvert.DeserializeObject<Shape>("{\"width\":1}", new ShapeConverter()));
        Assert.Equal("Concrete implementation registration not found for abstract type Shape.", ex.Message);

        Assert.IsType<Box>(JsonConvert.DeserializeObject<Shape>("{\"width\":1}", new RootShapeConverter()));
        Assert.IsType<Circle>(JsonConvert.DeserializeObject<Shape>("{}", new RootShapeConverter()));
        // A JSON null gives null from both converters instead of an error.
        Assert.Null(JsonConvert.DeserializeObject<Shape>("null", new RootShapeConverter()));
        Assert.Null(JsonConvert.DeserializeObject<Shape>("null", new ShapeConverter()));
        var shared = new SlowRootShapeConverter();
        var wrong = 0;
        // Two threads each deserialize 50 times through one converter instance. Every result of
        // the wrong type is counted.
        var threads = new[] { (Json: "{\"width\":1}", Type: typeof(Box)), (Json: "{}", Type: typeof(Circle)) }.Select(shape => new Thread(() =>
        {
            for (var i = 0; i < 50; i++)
                if (JsonConvert.DeserializeObject<Shape>(shape.Json, shared)!.GetType() != shape.Type) Interlocked.Increment(ref wrong);
        })).ToList();
        threads.ForEach(thread => thread.Start());
        threads.ForEach(thread => thread.Join());
        Assert.Equal(0, wrong);

        // JsonConverterUsingType always creates the named concrete type.
        Assert.IsType<Circle>(JsonConvert.DeserializeObject<Shape>("{\"radius\":1}", new JsonConverterUsingType<Shape, Circle>()));
    }

    [Fact]
    public void EnumJsonConverter_uses_json_property_names()
    {
        var converter = new EnumJsonConverter<Color>();
        Assert.Equal("\"dark-blue\"", JsonConvert.SerializeObject(Color.DarkBlue, converter));
        Assert.Equal(Color.DarkBlue, JsonConvert.DeserializeObject<Color>("\"dark-blue\"", converter));
        // Lookup by string uses the written names. "Red" is found, while "DarkBlue" is not because
        // its written name is "dark-blue".
        Assert.Equal((2, true, (Color?)Color.Red, "dark-blue"), (converter.Count, converter.Contains("Red"), converter["Red"], converter[Color.DarkBlue]));
        Assert.Null(converter["DarkBlue"]);
        // Matching is case-sensitive, so "red" fails. The message lists the written names.
        Assert.Equal("Must be one of [Red, dark-blue]", Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Color>("\"red\"", converter)).Message);
        Assert.Equal("Expected a string", Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<Color>("null", converter)).Message);
    }

    [Fact]
    public void OptionCreationConverter_reads_and_writes_options()
    {
        // None is written and read as JSON null.
        var converter = new OptionCreationConverter<int>();
        Assert.Equal(Option<int>.Some(5), JsonConvert.DeserializeObject<Option<int>>("5", converter));
        Assert.Equal(Option<int>.None, JsonConvert.DeserializeObject<Option<int>>("null", converter));
        Assert.Equal("5", JsonConvert.SerializeObject(Option<int>.Some(5), converter));
        Assert.Equal("null", JsonConvert.SerializeObject(Option<int>.None, converter));
    }

    [Fact]
    public void ServiceBusMessage_round_trips_with_nested_data()
    {
        // Data is itself a JSON string, nested inside the message JSON.
        var message = new Notice(JsonConvert.SerializeObject(new { Id = 3 }));
        var parsed = ServiceBusMessageBase.Parse<Notice>(message.Serialize());
        Assert.Equal(message, parsed);
        Assert.Equal(3, parsed.GetData<Dictionary<string, int>>()["Id"]);
        // Parsing "null" gives null rather than throwing.
        Assert.Null(ServiceBusMessageBase.Parse<Notice>("null"));
        Assert.Equal(1, (new ServiceBusRetry("x") with { RetryCount = 1 }).RetryCount);
    }

    public record ServiceBusRetry(string Data) : ServiceBusMessageRetryableBase(Data);
}
