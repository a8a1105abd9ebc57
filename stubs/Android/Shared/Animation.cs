// Stand-in for Android.Views.Animations, Android.Animation and Android.Transitions (Mono.Android): animations take no
// time here. A view animation (View.StartAnimation) raises AnimationStart and AnimationEnd at once on the UI queue; an
// animator's Start sets the end values on its target and ends at once; transitions are inflated as plain markers.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Views
{
    public partial class View
    {
        /// <summary>
        /// The animation takes no time. AnimationStart and AnimationEnd both fire in one message
        /// posted to the main looper, where Android spreads the animation over its Duration.
        /// </summary>
        public void StartAnimation(Android.Views.Animations.Animation animation) => animation.StartOn(this);
    }
}

namespace Android.Views.Animations
{
    public abstract partial class Animation : Java.Lang.Object
    {
        private readonly List<Android.Views.View> targets = new List<Android.Views.View>();
        private bool started;

        public long Duration { get; set; }
        public bool FillAfter { get; set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;

        // views started on the same animation in one UI message share one run, as on the device
        internal void StartOn(Android.Views.View view)
        {
            targets.Add(view);
            if (started)
            {
                return;
            }
            started = true;
            new Handler(Looper.MainLooper).Post(() =>
            {
                started = false;
                var views = targets.ToList();
                targets.Clear();
                AnimationStart?.Invoke(this, new AnimationStartEventArgs());
                if (FillAfter)
                {
                    views.ForEach(ApplyEnd);
                }
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs());
            });
        }

        protected virtual void ApplyEnd(Android.Views.View view) { }

        public partial class AnimationStartEventArgs : EventArgs { }

        public partial class AnimationEndEventArgs : EventArgs { }
    }

    public partial class AlphaAnimation : Animation
    {
        private readonly float toAlpha;

        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
            this.toAlpha = toAlpha;
        }

        /// <summary>
        /// This writes the end alpha into View.Alpha. An Android view animation changes only how
        /// the view is drawn and leaves the Alpha property as it was.
        /// </summary>
        protected override void ApplyEnd(Android.Views.View view) => view.Alpha = toAlpha;
    }

    public partial class AnimationUtils : Java.Lang.Object
    {
        /// <summary>An animation resource (anim/ or animator/) as a plain animation of no length.</summary>
        public static Animation LoadAnimation(Context context, int id)
        {
            if (id == 0)
            {
                throw new ArgumentException("Resource ID #0x0 is not an animation");
            }
            return new LoadedAnimation();
        }

        private class LoadedAnimation : Animation { }
    }
}

namespace Android.Animation
{
    public abstract partial class Animator : Java.Lang.Object
    {
        public long StartDelay { get; set; }

        /// <summary>Ends at once: the end values are set on the target now.</summary>
        public abstract void Start();
    }

    public partial class ValueAnimator : Animator
    {
        /// <summary>
        /// The duration is dropped and not stored.
        /// </summary>
        public ValueAnimator SetDuration(long duration)
        {
            return this;
        }

        public override void Start() { }
    }

    public sealed partial class ObjectAnimator : ValueAnimator
    {
        private Java.Lang.Object target;
        private PropertyValuesHolder[] values;

        public static ObjectAnimator OfPropertyValuesHolder(Java.Lang.Object target, params PropertyValuesHolder[] values)
            => new ObjectAnimator { target = target, values = values };

        public override void Start()
        {
            foreach (var holder in values.Where(v => v.Values.Length > 0))
            {
                // "scaleX" -> ScaleX
                string name = char.ToUpperInvariant(holder.PropertyName[0]) + holder.PropertyName.Substring(1);
                var property = target.GetType().GetProperty(name);
                if (property == null || !property.CanWrite || property.PropertyType != typeof(float))
                {
                    throw new InvalidOperationException("Could not find property " + holder.PropertyName + " on " + target.GetType().Name);
                }
                // This jumps straight to the last value. It ignores StartDelay and the in-between
                // values an Android animator would step through.
                property.SetValue(target, holder.Values[holder.Values.Length - 1]);
            }
        }
    }

    public partial class PropertyValuesHolder : Java.Lang.Object
    {
        public string PropertyName { get; private set; }
        internal float[] Values { get; private set; }

        public static PropertyValuesHolder OfFloat(string propertyName, params float[] values)
            => new PropertyValuesHolder { PropertyName = propertyName, Values = values };
    }

    public sealed partial class AnimatorSet : Animator
    {
        private readonly List<Animator> children = new List<Animator>();

        public AnimatorSet() { }

        public void PlaySequentially(IList<Animator> items) => children.AddRange(items);

        public void PlayTogether(params Animator[] items) => children.AddRange(items);

        public override void Start() => children.ForEach(child => child.Start());
    }

    public partial class LayoutTransition : Java.Lang.Object { }
}

namespace Android.Transitions
{
    public abstract partial class Transition : Java.Lang.Object { }

    public partial class TransitionInflater : Java.Lang.Object
    {
        private TransitionInflater() { }

        public static TransitionInflater From(Context context) => new TransitionInflater();

        /// <summary>
        /// The resource id is ignored, and the result has no targets or timing. Android parses the
        /// transition XML instead.
        /// </summary>
        public Transition InflateTransition(int resource) => new InflatedTransition();

        private class InflatedTransition : Transition { }
    }
}
