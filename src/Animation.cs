using System;
using System.Reflection;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Akytos
{
    /// <summary>
    /// A class that represents a single clip of an animation, like running, jumping or attacking.
    /// </summary>
    public class AnimationClip
    {
        /// <summary>
        /// Lanes are keyed first by target object, then by property name. Each property of a target
        /// therefore has one lane.
        /// </summary>
        private readonly Dictionary<object, Dictionary<string, AnimationLane>> animationLanes;

        public AnimationClip(AnimationBlendMode blendMode = AnimationBlendMode.Linear)
        {
            animationLanes = new Dictionary<object, Dictionary<string, AnimationLane>>();
            BlendMode = blendMode;
            CurrentTimeStamp = 0.0f;
            Length = 0.0f;
        }

        internal Dictionary<object, Dictionary<string, AnimationLane>> AnimationLanes => animationLanes;

        /// <summary>
        /// The length of the clip in seconds.
        /// </summary>
        public float Length { get; internal set; }

        /// <summary>
        /// The timestamp that is currently being animated.
        /// </summary>
        public float CurrentTimeStamp { get; internal set; }

        /// <summary>
        /// Controls how the animation will be interpolated between keyframes.
        /// </summary>
        public AnimationBlendMode BlendMode { get; set; }

        /// <summary>
        /// Adds a keyframe to this <see cref="AnimationClip"/>.
        /// </summary>
        /// <param name="target">The target the property holder</param>
        /// <param name="timestamp">
        /// The timestamp when the value should be assumed. Note that interpolation will go from this timestamp to the next.
        /// If the next timestamp value is lower than the current one, the value will be set when the <see cref="CurrentTimeStamp" /> comes
        /// to the end of the animation's <see cref="Length" />.
        /// </param>
        /// <param name="propertyName">The name of the property to be animated.</param>
        /// <param name="value">The value the property will assume in the <paramref name="timestamp" />.</param>
        public void AddKeyFrame(object target, float timestamp, string propertyName, object value)
        {
            // Looks up a public property by name on the runtime type of target. When none is found
            // the keyframe is dropped after logging.
            var propertyInfo = target.GetType().GetProperty(propertyName);

            if (propertyInfo == null)
            {
                Debug.LogError($"No property named {propertyName} was found on type {target.GetType().Name}");
                return;
            }
            
            if (!animationLanes.ContainsKey(target))
            {
                animationLanes.Add(target, new Dictionary<string, AnimationLane>());
            }

            if (!animationLanes[target].ContainsKey(propertyName))
            {
                var lane = new AnimationLane(target, propertyInfo);
                animationLanes[target].Add(propertyName, lane);
            }

            animationLanes[target][propertyName].AddKeyFrame(timestamp, value);

            // Length is the largest timestamp added; only AddKeyFrames stretches it to a duration.
            if (timestamp > Length) Length = timestamp;
        }
    }

    public static class AnimationClipExtensions
    {
        /// <summary>
        /// Adds equally distributed keyframes over a duration with multiple values. 
        /// For example, 2 keyframes over 1 second will be distributed every 0.5 seconds until it reaches the 1 second timestamp
        /// The first value will be assumed at 0.0s and the second one at 0.5s, held until the clip's length of 1s.
        /// </summary>
        /// <param name="clip">The <see cref="AnimationClip"/> to add keyframes to.</param>
        /// <param name="target">The target the property holder</param>
        /// <param name="duration">The duration of animating all values.</param>
        /// <param name="propertyName">The name of the property to be animated.</param>
        /// <param name="values">The values the property will assume during the animation.</param>
        public static void AddKeyFrames(this AnimationClip clip, object target, float duration,
            string propertyName, object[] values)
        {
            // Values are spaced duration / count apart starting at 0. Four values over 1 s land at
            // 0, 0.25, 0.5 and 0.75, and Length becomes 1, so the last value holds for its share.
            // With no values nothing is added.
            var count = values.Length;
            float distKeys = duration / count;

            for (int i = 0; i < count; i++)
            {
                float timestamp = distKeys * i;
                clip.AddKeyFrame(target, timestamp, propertyName, values[i]);
            }

            if (count > 0 && duration > clip.Length) clip.Length = duration;
        }
    }

    internal class AnimationLane
    {
        private readonly List<KeyFrame> keyFrames;

        public AnimationLane(object target, PropertyInfo propertyHandle)
        {
            PropertyHandle = propertyHandle;
            keyFrames = new List<KeyFrame>();
        }

        public PropertyInfo PropertyHandle { get; }

        public ReadOnlyCollection<KeyFrame> KeyFrames => keyFrames.AsReadOnly();

        internal void AddKeyFrame(float timestamp, object value)
        {
            // Id is the insertion index, and frames are never sorted. Next-frame lookup uses Id +
            // 1, so keyframes must be added in ascending timestamp order.
            keyFrames.Add(new KeyFrame(keyFrames.Count, timestamp, value));
        }
    }

    public class AnimationSystem : SystemBase
    {
        private readonly Dictionary<Type, IInterpolator> interpolators = new();

        /// <summary>
        /// Scans only assemblies loaded at construction time. Each interpolator needs a
        /// parameterless constructor.
        /// </summary>
        public AnimationSystem()
        {
            // Registers all types that implement IInterpolator except interfaces
            var interpolatorTypes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(s => s.GetTypes())
                .Where(p => typeof(IInterpolator).IsAssignableFrom(p) && !p.IsInterface);

            foreach (var interpolatorType in interpolatorTypes)
            {
                if (Activator.CreateInstance(interpolatorType) is not IInterpolator instance) continue;
                
                // The type the interpolator works on (e.g. float for IInterpolator<float>)
                var interpolatedType = instance.GetType()
                    .GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType)
                    .GetGenericArguments()[0];
                    
                // Keyed by the generic argument of the first generic interface. Two interpolators
                // for the same type make Add throw.
                interpolators.Add(interpolatedType, instance);
            }
        }
        
        public AnimationStatistics Statistics { get; private set; }
        protected override void OnUpdate(Timestep step)
        {
            var animatorComponents = Registry.GetComponentsOfType<AnimatorComponent>();

            int activeAnimations = 0;
            foreach (var component in animatorComponents)
            {
                if (!component.Enabled)
                    continue;
                
                activeAnimations++;
                // An enabled animator must have a CurrentAnimation; the clip is used without a
                // null check.
                var clip = component.CurrentAnimation;
                // Switching clips rewinds the previous clip to 0 so it restarts when played again.
                // The new clip continues from its own CurrentTimeStamp.
                if (clip != component.PreviousAnimation)
                {
                    if (component.PreviousAnimation != null)
                    {
                        component.PreviousAnimation.CurrentTimeStamp = 0.0f;
                    }

                    component.PreviousAnimation = clip;
                }

                foreach (var target in clip.AnimationLanes.Keys)
                {
                    var propertyLanes = clip.AnimationLanes[target];

                    foreach (var propertyName in propertyLanes.Keys)
                    {
                        var animLane = propertyLanes[propertyName];
                        var propertyType = animLane.PropertyHandle.PropertyType;
                        // With no interpolator for the property type, only each keyframe's exact
                        // value is applied, as a step.
                        interpolators.TryGetValue(propertyType, out var interpolator);

                        var keyList = animLane.KeyFrames;

                        foreach (var frame in keyList)
                        {
                            // At time 0 the played flags are cleared, so each keyframe's value is
                            // applied once per pass of the clip.
                            if (clip.CurrentTimeStamp == 0.0f)
                            {
                                frame.PlayedThisFrame = false;
                            }
                            
                            // The last frame wraps to the first: with 3 frames, frame 2 pairs with
                            // frame 0.
                            int nextKeyId = (frame.Id + 1) % keyList.Count;
                            var nextFrame = keyList[nextKeyId];
                            bool currentFrame = false;

                            if (nextKeyId != 0)
                            {
                                currentFrame = clip.CurrentTimeStamp >= frame.TimeStamp &&
                                               clip.CurrentTimeStamp < nextFrame.TimeStamp;
                            }
                            else
                            {
                                // The last keyframe is active from its timestamp up to Length, and
                                // on the tick that reaches Length, so one at the clip's end is
                                // applied before the clip wraps.
                                currentFrame = clip.CurrentTimeStamp >= frame.TimeStamp &&
                                               clip.CurrentTimeStamp < clip.Length ||
                                               clip.CurrentTimeStamp + step >= clip.Length;
                            }
                            
                            if (currentFrame)
                            {
                                if (clip.BlendMode != AnimationBlendMode.Discrete && interpolator != null)
                                {
                                    // The last keyframe blends toward the first until the clip's end.
                                    var interpolatedValue = interpolator.Interpolate(
                                        frame.Value, nextFrame.Value,
                                        frame.TimeStamp, nextKeyId != 0 ? nextFrame.TimeStamp : clip.Length,
                                        clip.CurrentTimeStamp
                                    );

                                    animLane.PropertyHandle.SetValue(target, interpolatedValue);
                                }

                                // The interpolated value is written first. On the first active
                                // tick the exact keyframe value then overrides it.
                                if (!frame.PlayedThisFrame)
                                {
                                    animLane.PropertyHandle.SetValue(target, frame.Value);
                                    frame.PlayedThisFrame = true;
                                }
                            }
                        }
                    }
                }
                
                // The step converts implicitly to seconds.
                clip.CurrentTimeStamp += step;
                // Wraps to 0 and drops the excess: Length 0.75, time 0.74 + 0.016 = 0.756 becomes
                // 0.
                if (clip.CurrentTimeStamp >= clip.Length)
                {
                    clip.CurrentTimeStamp = 0.0f;
                }
            }
            
            // Counts enabled animator components in this update.
            Statistics = new AnimationStatistics(activeAnimations);
        }
    }

    public readonly struct AnimationStatistics
    {
        public AnimationStatistics(int activeClips)
        {
            ActiveClips = activeClips;
        }
        
        public int ActiveClips { get; }
    }

    public class AnimatorComponent : IComponent
    {
        /// <summary>
        /// The current animation clip being played.
        /// </summary>
        public AnimationClip CurrentAnimation { get; set; }

        /// <summary>
        /// The previous animation clip that was played.
        /// </summary>
        internal AnimationClip PreviousAnimation { get; set; }

        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// An interpolator that interpolate every value between a start and an end.
    /// </summary>
    internal class FloatInterpolator : IInterpolator<float>
    {
        /// <summary>
        /// Linear blend: start 0, end 10, times 0 to 2, current 0.5 gives alpha 0.25 and 2.5. Equal
        /// start and end times give a non-finite result.
        /// </summary>
        public float Interpolate(float start, float end, float startTime, float endTime, float currentTime)
        {
            float deltaTime = endTime - startTime;
            float alpha = (currentTime - startTime) / deltaTime;

            return ((end - start) * alpha) + start;
        }

        public object Interpolate(object start, object end, float startTime, float endTime, float currentTime)
        {
            // The values must be boxed floats; a boxed int or double throws InvalidCastException
            // on unboxing.
            return Interpolate((float)start, (float)end, startTime, endTime, currentTime);
        }
    }

    internal class KeyFrame
    {
        public KeyFrame(int id, float timeStamp, object value)
        {
            Id = id;
            TimeStamp = timeStamp;
            Value = value;
        }

        internal int Id { get; }

        /// <summary>
        /// The timestamp in seconds that represents the moment in an animation clip that the value should assumed.
        /// </summary>
        public float TimeStamp { get; set; }

        /// <summary>
        /// The value the target property will assume.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Set once this keyframe's value has been applied in the current pass; cleared when the
        /// clip is at 0.
        /// </summary>
        internal bool PlayedThisFrame { get; set; }
    }
}
