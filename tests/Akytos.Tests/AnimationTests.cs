/*
 * Runs animation clips inside a real TestApplication loop and checks what an AnimationSystem
 * writes into component properties. Play builds a scene with an AnimationSystem and one animator
 * during Attach. On each Update it records the clip's timestamp, ticks the scene and reads the
 * animated value, and it closes once enough time has been played. The tests compare those samples
 * with what linear blending, sprite stepping, discrete stepping and looping should give. One test
 * drives its own loop to switch clips mid-run and read the system's statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightInject;
using Xunit;

namespace Akytos.Tests
{
    /// <summary>
    /// Clips played by a scene's AnimationSystem with the loop's real timesteps: each sample pairs the
    /// clip's timestamp before an update with the value that update applied.
    /// </summary>
    public class AnimationTests
    {
        /// <summary>
        /// Returns one sample per loop tick; setup runs inside Attach, so it can use the layer's
        /// services, and read is called right after the scene's update.
        /// </summary>
        private static List<(float time, T value)> Play<T>(Func<ProbeLayer, AnimationClip> setup, Func<T> read,
            float seconds)
        {
            var samples = new List<(float, T)>();
            float elapsed = 0;
            // Assigned in Attach, which runs inside Run, so the Update hook reaches them through
            // the shared closure.
            Scene scene = null;
            AnimationClip clip = null;
            var app = new TestApplication
            {
                Attach = layer =>
                {
                    scene = layer.Services.GetInstance<ISceneManager>().CreateScene("Animation");
                    scene.AddSystem<AnimationSystem>();
                    clip = setup(layer);
                    scene.CreateGameObject("Animated").AddComponent<AnimatorComponent>().CurrentAnimation = clip;
                },
                Update = (layer, step) =>
                {
                    // Taken before the scene advances the clip; read after OnUpdate, the timestamp
                    // would already include this step.
                    float time = clip.CurrentTimeStamp;
                    scene.OnUpdate(step);
                    samples.Add((time, read()));
                    // The first step spans the whole start-up, so the played time counts from the second.
                    if (layer.Frame > 0) elapsed += step;
                    // elapsed must exceed seconds, so at least that much time is played; for 0.9
                    // in the sprite test that is more than two passes of a 0.4 s clip.
                    if (elapsed > seconds) Application.Instance.Close();
                    // Frames of a few milliseconds, as with a display's refresh, rather than a busy loop's.
                    System.Threading.Thread.Sleep(4);
                }
            };
            app.Run();
            return samples;
        }

        [Fact]
        public void FloatsBlendLinearlyAndTheLastKeyFrameBlendsBackUntilTheDuration()
        {
            var target = new Transform2DComponent();
            var clip = new AnimationClip();
            // Two values over 0.4 s put keyframes at 0 and 0.2; the second blends back toward the
            // first until 0.4.
            clip.AddKeyFrames(target, 0.4f, nameof(Transform2DComponent.Rotation), new object[] { 0f, 10f });

            var samples = Play(_ => clip, () => target.Rotation, 0.5f);

            Assert.Equal(0.4f, clip.Length);
            Assert.All(samples, s => Assert.InRange(s.value, 0f, 10f));
            // The first tick in a keyframe's span applies its exact value; the later ticks blend.
            for (int i = 1; i < samples.Count; i++)
            {
                var (time, value) = samples[i];
                // A pair counts only if the timestamp rose, so there was no wrap back to 0, and
                // both samples lie on the same side of 0.2; each checked tick is thus a later tick
                // inside one span.
                bool sameSpan = samples[i - 1].time < time && (samples[i - 1].time < 0.2f) == (time < 0.2f);
                if (!sameSpan) continue;
                // For example, time 0.1 gives 0.1 / 0.2 * 10 = 5, and time 0.3 gives 10 - 0.1 /
                // 0.2 * 10 = 5.
                float expected = time < 0.2f ? time / 0.2f * 10f : 10f - (time - 0.2f) / 0.2f * 10f;
                Assert.Equal(expected, value, 3);
            }
        }

        [Fact]
        public void SpritesStepThroughEveryValueAndLoopAtTheDuration()
        {
            var target = new SpriteRendererComponent();
            var clip = new AnimationClip();
            Sprite[] sprites = null;

            var samples = Play(layer =>
            {
                // A 4 by 1 texture cut into 1 by 1 sprites gives four sprites, which the 0.4 s
                // clip spaces 0.1 s apart.
                sprites = layer.Services.GetInstance<IAssetFactory>().CreateTexture2D("sheet", 4, 1).CreateSprites(1, 1);
                clip.AddKeyFrames(target, 0.4f, nameof(SpriteRendererComponent.Sprite), sprites);
                return clip;
            }, () => target.Sprite, 0.9f);

            Assert.Equal(0.4f, clip.Length);
            // The sprite shown is the one whose 0.1 s slot holds the timestamp, with no blending;
            // time 0.25, for example, gives index 2.
            Assert.All(samples, s => Assert.Same(sprites[(int)(s.time / 0.1f)], s.value));
            Assert.Equal(4, samples.Select(s => s.value).Distinct().Count());
            Assert.Contains(samples, s => s.time >= 0.3f);
            // The first tick starts at 0, so a second sample at 0 means the clip wrapped around at
            // its end.
            Assert.True(samples.Count(s => s.time == 0) >= 2);
        }

        [Fact]
        public void DiscreteClipsStepFloatsWithoutBlending()
        {
            var target = new Transform2DComponent();
            var clip = new AnimationClip(AnimationBlendMode.Discrete);
            clip.AddKeyFrame(target, 0f, nameof(Transform2DComponent.Rotation), 0f);
            clip.AddKeyFrame(target, 0.1f, nameof(Transform2DComponent.Rotation), 5f);
            clip.AddKeyFrame(target, 0.3f, nameof(Transform2DComponent.Rotation), 9f);

            var samples = Play(_ => clip, () => target.Rotation, 0.5f);

            // With keyframes at 0, 0.1 and 0.3, the clip ends at its last keyframe, so Length is
            // 0.3.
            Assert.Equal(0.3f, clip.Length);
            // The last keyframe, at the clip's end, is applied on the tick that wraps the clip to 0.
            for (int i = 0; i < samples.Count - 1; i++)
            {
                // A sample is the wrapping tick when the next one starts again at 0, which is why
                // the loop stops one short. Otherwise a time under 0.1 holds 0 and a later one
                // holds 5, with no blend toward 9.
                bool wraps = samples[i + 1].time == 0;
                Assert.Equal(wraps ? 9f : samples[i].time < 0.1f ? 0f : 5f, samples[i].value);
            }
            Assert.Contains(samples, s => s.value == 9f);
        }

        [Fact]
        public void SwitchingClipsRewindsThePreviousAndStatisticsCountEnabledAnimators()
        {
            var target = new Transform2DComponent();
            var first = new AnimationClip();
            // Ten-second clips cannot wrap in these few frames, so a zero timestamp on first can
            // only come from the switch.
            first.AddKeyFrames(target, 10f, nameof(Transform2DComponent.Rotation), new object[] { 0f, 1f });
            var second = new AnimationClip();
            second.AddKeyFrames(target, 10f, nameof(Transform2DComponent.Rotation), new object[] { 0f, 1f });
            float beforeSwitch = 0;
            AnimationStatistics statistics = default;
            var app = new TestApplication
            {
                Attach = layer =>
                {
                    var scene = layer.Services.GetInstance<ISceneManager>().CreateScene("Animation");
                    var system = scene.AddSystem<AnimationSystem>();
                    var animator = scene.CreateGameObject("Animated").AddComponent<AnimatorComponent>();
                    animator.CurrentAnimation = first;
                    // A disabled animator with no clip, which the statistics must not count as
                    // active.
                    var idle = scene.CreateGameObject("Idle").AddComponent<AnimatorComponent>();
                    idle.Enabled = false;
                    TestApplication app = (TestApplication)Application.Instance;
                    // Replaces the Update hook from inside Attach so it can reach the scene,
                    // system and animator created here.
                    app.Update = (probe, step) =>
                    {
                        if (probe.Frame == 3)
                        {
                            // Taken before the switch, to show that first had advanced before it
                            // was rewound.
                            beforeSwitch = first.CurrentTimeStamp;
                            animator.CurrentAnimation = second;
                        }

                        scene.OnUpdate(step);
                        // Overwritten on each update, so the assertion sees the statistics from
                        // the last tick, after the switch.
                        statistics = system.Statistics;
                        if (probe.Frame == 4) Application.Instance.Close();
                    };
                }
            };

            app.Run();

            Assert.True(beforeSwitch > 0);
            Assert.Equal(0f, first.CurrentTimeStamp);
            Assert.True(second.CurrentTimeStamp > 0);
            Assert.Equal(1, statistics.ActiveClips);
        }
    }
}
