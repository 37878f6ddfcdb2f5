using System;
using Xunit;
using Xunit.Abstractions;

namespace PelnoVo.Tests
{
    public class ExploreTests
    {
        readonly ITestOutputHelper output;
        public ExploreTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Explore()
        {
            using var s = new Session();
            foreach (var c in Environment.GetEnvironmentVariable("CMDS").Split(';'))
            {
                output.WriteLine("> " + c);
                output.WriteLine(s.Phone.Do(c));
            }
        }
    }
}
