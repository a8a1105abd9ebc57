// Part of the Android host stand-in (Mono.Android): the root of the type hierarchy. Each type is partial; the files
// beside this one give the members.
using System;

namespace Java.Lang
{
    public partial class Object : IDisposable
    {
        public Object() { }
        public virtual void Dispose() { }
    }
    public partial interface ICharSequence { }
}

namespace Android.Util
{
    public partial interface IAttributeSet { }
}

namespace Android.Content
{
    public partial class Context : Java.Lang.Object { }
    public partial class ContextWrapper : Context { }
}

namespace Android.Views
{
    public partial class View : Java.Lang.Object
    {
        public View(Android.Content.Context context) : this(context, null) { }
        public View(Android.Content.Context context, Android.Util.IAttributeSet attrs)
        {
            Context = context;
        }
        public Android.Content.Context Context { get; }
    }
    public partial class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context) { }
        public ViewGroup(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}
