/*
 * Drives the CSV DataSink writer directly, without the service or IPC, to pin down how topic
 * options shape the files. Write fills in a two-tag topic, prepares the sink, feeds one
 * ReceiveData call per row and disposes the sink before listing the files, so every test compares
 * finished files by lines or bytes.
 */
using System.Text;
using Alrenex.Talvivex.Common.IPC.Contracts;
using Alrenex.Talvivex.Common.Logging;
using Alrenex.Talvivex.Connector.CSV.Ops;
using Xunit;

namespace Connector.CSV.Tests;

// The rules of the CSV writer (021 DataSink), driven as DataSinkService drives it.
public class CsvWriterTests
{
    /// <summary>
    /// A fixed UTC instant keeps timestamps and time-based file names reproducible.
    /// </summary>
    static readonly DateTime T0 = new DateTime(2024, 3, 1, 10, 30, 0, DateTimeKind.Utc);

    static async Task<string[]> Write(Topic topic, params (DateTime Time, object A, uint Status)[] rows)
    {
        // ??= keeps a name or folder the caller already set; the Overwrite test depends on this to
        // write twice into the same folder.
        topic.Name ??= "T";
        topic.TopicFolder ??= Directory.CreateTempSubdirectory("talvivex-csv-writer").FullName;
        // Tag A carries each row's value and status; tag B is always 7 with status 0, which is why
        // every expected line ends in 7.
        topic.Tags = new List<Tag> { new Tag { Id = 1, Name = "A" }, new Tag { Id = 2, Name = "B" } };
        using (var sink = new DataSink("tests", "CSV", new NullLogger(), null))
        {
            await sink.PrepareDataSink(new List<Topic> { topic }, topic.Tags.ToDictionary(t => t.Id, t => new SinkTag(topic, t)), null);
            foreach (var row in rows)
                Assert.Equal(0, await sink.ReceiveData(null, 1, 1, row.Time, new List<DataValue> { new DataValue(1, row.A, 0, row.Status), new DataValue(2, 7, 0, 0u) }));
        }
        // Sorted by name so the order is stable and written[0] is the first file by name.
        return Directory.GetFiles(topic.TopicFolder).OrderBy(f => f).ToArray();
    }

    [Fact]
    public async Task Uncertain_and_bad_values_follow_the_topic_options()
    {
        var ignoreUncertain = await Write(new Topic { WriteUncertainValueOption = Topic.WriteValueOptionType.Ignore, WriteBadValueOption = Topic.WriteValueOptionType.WriteNull },
            (T0, 1, 0u), (T0, 2, 0x40000000u), (T0, 3, 0x80000000u));
        // Uncertain ignored: the 0x40000000 row repeats the last written A (1). Bad as WriteNull:
        // the 0x80000000 row leaves A empty. No header, since AddHeader is unset.
        Assert.Equal(new[] { "1,7", "1,7", ",7" }, File.ReadAllLines(ignoreUncertain.Single()));

        var writeUncertain = await Write(new Topic { WriteUncertainValueOption = Topic.WriteValueOptionType.WriteValue, WriteBadValueOption = Topic.WriteValueOptionType.Ignore, WriteValueStatus = true },
            (T0, 1, 0x40000000u), (T0, 3, 0x80000000u));
        // With WriteValueStatus each value gets a status column; bad ignored makes the 0x80000000
        // row repeat the previous A value and status unchanged.
        Assert.Equal(new[] { "1,0x40000000,7,0x00000000", "1,0x40000000,7,0x00000000" }, File.ReadAllLines(writeUncertain.Single()));
    }

    [Theory]
    [InlineData(Topic.BeginNewFileOptionType.EveryHour, 2)]
    [InlineData(Topic.BeginNewFileOptionType.EveryDay, 2)]
    [InlineData(Topic.BeginNewFileOptionType.Never, 1)]
    public async Task A_new_file_begins_every_day_or_hour_or_never(Topic.BeginNewFileOptionType option, int files)
    {
        var topic = new Topic { BeginNewFileOption = option, AddHeader = true, WriteSampleDateTimeUtc = true };
        // The third row is an hour later for EveryHour and a day later otherwise, so EveryHour and
        // EveryDay each start a second file and Never keeps one.
        var written = await Write(topic, (T0, 1, 0u), (T0.AddMinutes(10), 2, 0u), (option == Topic.BeginNewFileOptionType.EveryHour ? T0.AddHours(1) : T0.AddDays(1), 3, 0u));
        Assert.Equal(files, written.Length);
        // The first file's name comes from GetFileName applied to the first sample's local time.
        Assert.Equal(Path.Combine(topic.TopicFolder, DataSink.GetFileName(topic, T0.ToLocalTime())), written[0]);
        // The sample time column is written in UTC with milliseconds, e.g. 2024-03-01
        // 10:30:00.000, after a header that names it.
        Assert.Equal(new[] { "SampleDateTimeUtc,A,B", "2024-03-01 10:30:00.000,1,7" }, File.ReadAllLines(written[0]).Take(2));
    }

    [Theory]
    [InlineData(Topic.ValueSeparatorOptionType.Tab, Topic.TextEncodingType.Utf16, "", "1\t7")]
    [InlineData(Topic.ValueSeparatorOptionType.SemicolonWithIndicator, Topic.TextEncodingType.Ascii, "sep=;\n", "1;7")]
    [InlineData(Topic.ValueSeparatorOptionType.CustomWithIndicator, Topic.TextEncodingType.Utf8, "sep=|\n", "1|7")]
    public async Task Separators_and_encodings_follow_the_topic_options(Topic.ValueSeparatorOptionType separator, Topic.TextEncodingType encoding, string indicator, string row)
    {
        var topic = new Topic { ValueSeparatorOption = separator, TextEncoding = encoding, CustomValueSeparator = "|" };
        var bytes = File.ReadAllBytes((await Write(topic, (T0, 1, 0u))).Single());
        // The expected encoding comes from the same GetEncoding the writer uses. Its preamble is
        // skipped before decoding and then checked byte for byte, so both the text and any BOM are
        // verified.
        var expected = DataSink.GetEncoding(topic);
        // The WithIndicator separators start the file with a sep= line naming the separator; Tab
        // writes none. CustomValueSeparator only matters for the Custom option.
        Assert.Equal(indicator.Replace("\n", Environment.NewLine) + row + Environment.NewLine, expected.GetString(bytes, expected.GetPreamble().Length, bytes.Length - expected.GetPreamble().Length));
        Assert.Equal(expected.GetPreamble(), bytes.Take(expected.GetPreamble().Length));
    }

    [Fact]
    public async Task Overwrite_empties_the_file_that_an_earlier_session_wrote()
    {
        // Runs twice, appending and then overwriting, each time with a new topic and so a new
        // temporary folder.
        foreach (var overwrite in new[] { false, true })
        {
            var topic = new Topic { OverwriteFileContent = overwrite, BeginNewFileOption = Topic.BeginNewFileOptionType.Never };
            var file = (await Write(topic, (T0, 1, 0u))).Single();
            // The second session reuses the same topic, folder and file name; with Never there is
            // one file to append to or empty.
            await Write(topic, (T0, 2, 0u));
            Assert.Equal(overwrite ? new[] { "2,7" } : new[] { "1,7", "2,7" }, File.ReadAllLines(file));
        }
    }
}
