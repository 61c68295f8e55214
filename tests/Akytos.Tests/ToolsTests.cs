/*
 * Tests the engine's tool helpers: debug logging to the console, a disposable timer that reports
 * through a callback, math extensions for angles and matrix flattening, and the reflection check
 * for simple types.
 */
using System;
using System.IO;
using System.Numerics;
using Akytos.Analysis;
using Akytos.Tools;
using Xunit;

namespace Akytos.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void DebugPrintsEachLevelWithTheCallingAssemblyAndAssertOnlyOnFailure()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console.Out is global to the process, so the finally block restores it even if a log
            // call throws; without that, later output would go into this buffer.
            Console.SetOut(output);
            try
            {
                Debug.Log("trace {0}", 1);
                Debug.LogInfo("info");
                Debug.LogWarning("warn");
                Debug.LogError("error");
                Debug.Assert(true, "kept quiet");
                // Assert(true) prints nothing, so five lines are expected: one per level plus the
                // failed assert, logged at ERROR.
                Debug.Assert(false, "assert failed");
            }
            finally
            {
                Console.SetOut(console);
            }

            // RemoveEmptyEntries drops the empty piece after the final newline.
            string[] lines = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(5, lines.Length);
            Assert.EndsWith("[AKYTOS.TESTS:TRACE] :\ttrace 1", lines[0]);
            Assert.EndsWith("[AKYTOS.TESTS:INFO] :\tinfo", lines[1]);
            Assert.EndsWith("[AKYTOS.TESTS:WARN] :\twarn", lines[2]);
            Assert.EndsWith("[AKYTOS.TESTS:ERROR] :\terror", lines[3]);
            Assert.EndsWith("[AKYTOS.TESTS:ERROR] :\tassert failed", lines[4]);
        }

        [Fact]
        public void TimerReportsItsElapsedMillisecondsOnDispose()
        {
            ProfileResult result = default;
            using (new Timer("Sleep", r => result = r))
            {
                System.Threading.Thread.Sleep(20);
            }

            Assert.Equal("Sleep", result.Name);
            // Sleep(20) waits about 20 ms; 19 leaves a little slack below, and 1000 lets slow runs
            // pass.
            Assert.InRange(result.Time, 19.0f, 1000.0f);
            // The string form is the name, a colon, the time with three decimals and "ms", e.g.
            // "Sleep: 20.143ms".
            Assert.Matches(@"^Sleep: \d+\.\d{3}ms$", (string)result);
        }

        [Fact]
        public void MathConvertsAnglesAndFlattensMatricesRowByRow()
        {
            Assert.Equal(MathF.PI / 2, 90.0f.ToRadians(), 5);
            Assert.Equal(180.0f, MathF.PI.ToDegrees(), 4);
            var matrix = Matrix4x4.CreateTranslation(1, 2, 3);
            float[] values = matrix.ToFloatArray();
            // CreateTranslation stores the offset in M41–M43 with M44 = 1, so row-by-row
            // flattening puts the fourth row at indices 12–15.
            Assert.Equal(new[] { 1f, 2f, 3f, 1f }, values[12..]);
            Assert.Equal(1f, values[0]);
        }

        [Fact]
        public void SimpleTypesAreValueTypesAndStringLikeTypes()
        {
            Assert.True(typeof(int).IsSimpleType());
            Assert.True(typeof(Vector2).IsSimpleType());
            Assert.True(typeof(string).IsSimpleType());
            Assert.True(typeof(decimal).IsSimpleType());
            Assert.False(typeof(object).IsSimpleType());
            Assert.False(typeof(Sprite).IsSimpleType());
        }
    }
}
