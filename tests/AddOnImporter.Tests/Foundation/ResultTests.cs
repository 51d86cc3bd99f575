/*
 * Checks that Result and its subclasses survive a round trip to XML with their type, success flag,
 * error, connection flag and record count intact, how FromXml picks a subclass when the stored
 * class name is unknown, and how FailedResult builds its message.
 */
using System;
using GalvoMex;
using GalvoMex.DataAccess;
using Xunit;

namespace AddOnImporter.Tests.Foundation
{
    public class ResultTests
    {
        public static TheoryData<Result> Results => new TheoryData<Result>
        {
            Result.OKResult, new DataOKResult(3), new FailedResult("disk {0} full", "C"), new NotConnectedResult(), new DeadlockResult("victim"),
        };

        [Theory, MemberData(nameof(Results))]
        public void ResultSurvivesItsXmlRoundTrip(Result original)
        {
            var copy = Result.FromXml(original.ToXml());

            Assert.IsType(original.GetType(), copy);
            // A Result converts to bool, and the converted value matches IsOk.
            Assert.Equal(original.IsOk, (bool)copy);
            Assert.Equal(original.Error, copy.Error);
            Assert.Equal(original.NotConnected, copy.NotConnected);
            Assert.Equal(original.RecordsAffected, copy.RecordsAffected);
        }

        /// <summary>
        /// When ClassType names no known type, the elements decide: Ok with RecordsAffected gives
        /// DataOKResult, Ok alone gives OKResult, NotConnected gives NotConnectedResult, and
        /// anything else gives FailedResult.
        /// </summary>
        [Theory]
        [InlineData("<Result><ClassType>Other.Result</ClassType><Ok>Yes</Ok><RecordsAffected>5</RecordsAffected></Result>", typeof(DataOKResult), 5)]
        [InlineData("<Result><ClassType>Other.Result</ClassType><Ok>Yes</Ok></Result>", typeof(OKResult), 0)]
        [InlineData("<Result><Ok>No</Ok><NotConnected>Yes</NotConnected><Error>gone</Error></Result>", typeof(NotConnectedResult), 0)]
        [InlineData("<Result><Ok>No</Ok><Error>gone</Error></Result>", typeof(FailedResult), 0)]
        public void UnknownClassTypeIsReadFromTheOkAndNotConnectedElements(string xml, Type expected, int records)
        {
            var result = Result.FromXml(XmlOperations.CreateDocument(xml));

            Assert.IsType(expected, result);
            Assert.Equal(records, result.RecordsAffected);
        }

        [Fact]
        public void FailedResultFormatsOnlyWithArgumentsAndKeepsItsException()
        {
            var ex = new InvalidOperationException("broken");

            // Without arguments the text is not formatted, so braces stay literal; with arguments
            // {0} is replaced, giving a=1.
            Assert.Equal("{0} stays {braced}", new FailedResult("{0} stays {braced}").Error);
            Assert.Equal("a=1", new FailedResult("a={0}", 1).Error);
            Assert.Same(ex, new FailedResult(ex).Exception);
            // Built from an exception, the error text is the exception's message unless a format
            // text is given.
            Assert.Equal("broken", new FailedResult(ex).Error);
            Assert.Equal("at x", new FailedResult(ex, "at {0}", "x").Error);
            // A null Result converts to false.
            Assert.False((Result)null);
            Assert.True(new DataOKResult(2).HasRecordsAffected);
            Assert.True(new NotConnectedResult(ex).IsFailed);
        }
    }
}
