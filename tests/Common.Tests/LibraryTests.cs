/*
 * Exercises small helpers of the telneno and Dev.Base libraries: embedded resources read from the
 * calling assembly, error reports passed to a registered handler together with the method that
 * reported them, and conversions that fall back to a default instead of throwing.
 */
using Dev.Base;
using Xunit;

public class LibraryTests {

    [Fact]
    public void MResource_ReadsAnEmbeddedResourceOfTheCallingAssembly() {
        // Both MResource classes find the same resource embedded in this test assembly.
        Assert.Equal("embedded sample", telneno.MResource.GetString("Common.Tests.Sample.txt").Trim());
        Assert.Equal("embedded sample", Dev.Base.MResource.GetString("Common.Tests.Sample.txt").Trim());
        // A name with no resource gives null rather than throwing.
        Assert.Null(telneno.MResource.GetStream("Common.Tests.Missing.txt"));
    }

    [Fact]
    public void MError_ReportsToTheRegisteredHandlerWithTheCallingMethod() {
        var cReceived = new List<ErrorArgs>();
        // The list is touched only under its lock, both in the handler and in the checks, so
        // reading it never overlaps a handler call that is adding to it.
        MError.RegisterHandler(oArgs => { lock (cReceived) { cReceived.Add(oArgs); } });

        ReportFromHere();
        var oException = new InvalidOperationException("boom");
        MError.Process(oException);
        // A format that does not match its arguments is dropped, not thrown.
        MError.Process("{1}", "only one");

        lock (cReceived) {
            // Single also proves the formatted message was reported exactly once; its Method names
            // the method that called Process, not Process itself.
            ErrorArgs oFirst = cReceived.Single(o => o.Message == "device 7 lost");
            Assert.Equal(nameof(ReportFromHere), oFirst.Method.MethodName);
            Assert.Equal(typeof(LibraryTests).FullName, oFirst.Method.ClassName);
            Assert.Same(oException, cReceived.Single(o => o.Exception != null).Exception);
            Assert.DoesNotContain(cReceived, o => o.Message == "only one");
        }
    }

    /// <summary>
    /// NoInlining keeps ReportFromHere as a real stack frame, so the calling method that MError
    /// finds is this one and not the test.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ReportFromHere() {
        MError.Process("device {0} lost", 7);
    }

    [Fact]
    public void MConvert_GivesTheFallbackForNullDbNullAndFailures() {
        Assert.Equal(12, MConvert.ToInt("12"));
        Assert.Equal(0, MConvert.ToInt("abc"));
        // 2.5 gives 2, and 300, beyond the range of a byte, gives the fallback 0.
        Assert.Equal(2, MConvert.ToInt(2.5));
        Assert.Equal(0, MConvert.ToByte(300));
        Assert.Equal(0L, MConvert.ToLong(DBNull.Value));
        Assert.Equal("", MConvert.ToString(null));
        Assert.Equal("n/a", MConvert.ToString(DBNull.Value, "n/a"));
        Assert.Null(MConvert.ToNullableDecimal("x"));
        Assert.True(MConvert.ToBool("True"));
        // The number 5 gives true, while the text "yes" gives false.
        Assert.True(MConvert.ToBool(5));
        Assert.False(MConvert.ToBool("yes"));
        Assert.Equal(DateTime.MinValue, MConvert.ToDateTime("not a date"));
        // Two separate arrays with equal elements, nulls included, count as equal; an array
        // compared with null does not.
        Assert.True(MArray.Equals(new[] { "a", null }, new[] { "a", null }));
        Assert.False(MArray.Equals(new[] { 1 }, null));
    }
}
