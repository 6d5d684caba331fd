/*
 * Checks that JSON.Parse and JSONObject round-trip JSON text and read values back by index and
 * key. Malformed input must throw FormatException, objects built in code must serialize compactly,
 * and JSONBool must compare and hash by value.
 */
using System.Collections.Generic;
using Garnodor.Analytics;
using Xunit;

public class JsonTests
{
    [Fact]
    public void Parse_SavedEventBatchWritesBackTheSameText()
    {
        const string text = "[{\"eventName\":\"say \\\"hi\\\"\",\"eventParams\":{\"n\":1.5,\"list\":[1,-2,\"x\\ny\"],\"ok\":true,\"none\":null}},{\"event_type\":\"Custom\"}]";

        JSONNode node = JSON.Parse(text);

        Assert.Equal(text, node.ToString());
        // Parsing the output a second time checks that serialization is stable across repeated
        // round trips, not only correct once.
        Assert.Equal(text, JSON.Parse(node.ToString()).ToString());
        var batch = (JSONObject)node;
        // The escaped quotes in the source text come back unescaped through str.
        Assert.Equal("say \"hi\"", batch[0]["eventName"].str);
        Assert.True(((JSONBool)batch[0]["eventParams"].list[2]).AsBool);
    }

    [Fact]
    public void Parse_DeltaDnaFailureResponseReadsAsTheEndpointReadsIt()
    {
        JSONObject responses = new JSONObject("{\"responses\":[{\"code\":\"400\"},{\"code\":\"200\"}]}")["responses"];

        Assert.Equal(2, responses.Count);
        Assert.Equal("400", responses[0]["code"].str);
        Assert.Equal("200", responses[1]["code"].str);
        // Empty text still yields an object, and a missing key reads as null.
        Assert.Null(new JSONObject("")["responses"]);
        Assert.Throws<System.FormatException>(() => JSON.Parse("{\"a\":}"));
    }

    [Fact]
    public void JSONObject_BuildsEventsAsCompactJson()
    {
        var json = new JSONObject();
        json.AddField("name", "a\tb");
        json.AddField("count", 3);
        json.AddField("first", false);
        // A null string is written as the JSON literal null.
        json.AddField("missing", (string)null);
        var list = new JSONObject();
        list.Add(new JSONObject("{}"));
        json.AddField("list", list);

        // The tab is escaped as \t, no whitespace appears between tokens, and fields keep the
        // order they were added in.
        Assert.Equal("{\"name\":\"a\\tb\",\"count\":3,\"first\":false,\"missing\":null,\"list\":[{}]}", json.ToString());
    }

    [Fact]
    public void JSONBool_EqualsAndHashCodeAgreeOnTheValue()
    {
        // HashSet lookups call GetHashCode and then Equals, so Contains passes only if both depend
        // on the bool value alone.
        var set = new HashSet<JSONBool> { new JSONBool(true) };

        Assert.Contains(new JSONBool("true"), set);
        Assert.DoesNotContain(new JSONBool(false), set);
        Assert.True(new JSONBool(true).Equals(true));
        Assert.Equal("false", new JSONBool("false").Value);
    }
}
