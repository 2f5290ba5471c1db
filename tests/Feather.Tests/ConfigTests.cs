/*
 * Unit tests, built directly without the shared host, of Feather's lint codes and severities,
 * profile filtering, the naming blocklist and the identifier path the editor document finds at a
 * cursor.
 */
using System;
using DalroMex.Feather;
using DalroMex.Feather.Config;
using DalroMex.Feather.Utility;
using Xunit;

namespace Feather.Tests;

public class ConfigTests
{
    [Fact]
    public void LintDatabaseGetsKnownCodesAndRejectsUnknownOnes()
    {
        var db = new LintDatabase();
        Assert.Equal("GM1000", db.Get("GM1000").Code);
        Assert.Equal(LintType.Error, db.Get("GM1000").Type);
        // An unknown code throws ArgumentException rather than giving null or a default entry.
        Assert.Throws<ArgumentException>(() => db.Get("GM9999"));
    }

    [Fact]
    public void ProfileProhibitsRulesAboveIt()
    {
        var db = new LintDatabase();
        // GM1009 is an exhaustive rule, GM1000 a minimum one; GM1065 has no profile entry.
        Assert.True(db.IsMessageProhibitedInProfile("GM1009", LintProfile.minimum));
        Assert.True(db.IsMessageProhibitedInProfile("GM1009", LintProfile.strong));
        Assert.False(db.IsMessageProhibitedInProfile("GM1009", LintProfile.exhaustive));
        Assert.False(db.IsMessageProhibitedInProfile("GM1000", LintProfile.minimum));
        Assert.False(db.IsMessageProhibitedInProfile("GM1065", LintProfile.minimum));
    }

    [Fact]
    public void SeveritySetThroughMetadataReadsBackFromTheDatabase()
    {
        var db = new LintDatabase();
        // Get returns the entry whose Type the GM2017 property reads back, so setting one changes
        // the other.
        db.Get("GM2017").Type = LintType.Ignore;
        Assert.Equal(LintType.Ignore, db.GM2017);
        // GM1065 starts at None; the analysis tests raise it to Warning to see dereference
        // messages.
        Assert.Equal(LintType.None, db.GM1065);
    }

    [Fact]
    public void BlocklistSplitsOnAnyWhitespaceAndMatchesExactCase()
    {
        // Tab, newline and a double space all act as separators between names.
        var db = new NamingRuleDatabase { Blocklist = "foo\tbar\nbaz  qux" };
        Assert.True(db.IsNameBlocked("bar"));
        Assert.True(db.IsNameBlocked("qux"));
        // Matching is exact: neither a different case nor a prefix of a listed name is blocked.
        Assert.False(db.IsNameBlocked("Foo"));
        Assert.False(db.IsNameBlocked("fo"));
    }

    [Theory]
    [InlineData("x = a[i].b;", 10, "a[i].b")]
    [InlineData("obj.value = 1;", 6, "obj.value")]
    public void IdentifierPathAtCursor(string line, int column, string path)
    {
        var doc = new YYCodeEditor.Document(null, null, line, null);
        Assert.Equal(path, doc.GetIdentifierPathAtCursor(0, column).Item1);
    }
}
