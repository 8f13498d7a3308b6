/*
 * Checks that UpdateResponse.Parse reads the offered client version from a spaceapi reply and
 * rejects replies that lack the parts it needs.
 */
using System;
using ElveLor.Update;
using Xunit;

namespace CloudStorage.Tests
{
    public class UpdateResponseTests
    {
        [Fact]
        public void ParsesTheOfferedVersion()
        {
            UpdateResponse r = UpdateResponse.Parse("<spaceapi><actionresult><resultcode>0</resultcode></actionresult><clientversion><version>2.0.0.0</version><url>https://storage.example/setup.exe</url><effective>Y</effective><forceupgrade>n</forceupgrade><md5>abc</md5><interval>x</interval></clientversion></spaceapi>");
            Assert.Equal("2.0.0.0", r.Version);
            Assert.True(r.Effective);
            // forceupgrade given as a lowercase n reads as false.
            Assert.False(r.IsForceUpgrade);
            Assert.Equal("abc", r.MD5Hash);
            // The interval x is not a number, and the parsed value comes out as 60.
            Assert.Equal(60, r.IntervalInSecond);
        }

        [Fact]
        public void RejectsRepliesWithoutTheirParts()
        {
            Assert.Equal("50021", UpdateResponse.Parse("<spaceapi><actionresult><resultcode>50021</resultcode></actionresult></spaceapi>").ResultCode);
            Assert.Throws<ArgumentException>(() => UpdateResponse.Parse("<spaceapi/>"));
            // With result code 0 a missing clientversion throws, while the reply with 50021 above
            // parses without one.
            Assert.Throws<ArgumentException>(() => UpdateResponse.Parse("<spaceapi><actionresult><resultcode>0</resultcode></actionresult></spaceapi>"));
        }
    }
}
