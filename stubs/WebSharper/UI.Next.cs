// Plain stand-in for WebSharper UI.Next (Var, View, Doc, Elt, Attr and the client controls),
// which no registry here serves. WebSharper would compile the client code to JavaScript; here it
// runs in the server process and a Doc renders to plain HTML from the current values of its Vars.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WebSharper.UI.Next
{
    /// <summary>
    /// Process-wide change counter, bumped by every Var set and every finished Doc.Async, so a
    /// page can tell it is out of date; also hands out the numbers of controls and Vars.
    /// </summary>
    internal static class Changes
    {
        private static long version, lastId;
        internal static long Version => Interlocked.Read(ref version);
        internal static void Bump() => Interlocked.Increment(ref version);
        internal static long NextId() => Interlocked.Increment(ref lastId);
    }

    public sealed class Var<T>
    {
        internal readonly long Id = Changes.NextId();
        private readonly View<T> view;
        private T value;

        internal Var(T value)
        {
            this.value = value;
            view = new VarView<T>(this);
        }

        public T Value
        {
            get => value;
            set { this.value = value; Changes.Bump(); }
        }

        public View<T> View => view;
    }

    public static class Var
    {
        public static Var<T> Create<T>(T value) => new Var<T>(value);
        public static void Set<T>(Var<T> var, T value) => var.Value = value;
    }

    /// <summary>A value read when the page is rendered.</summary>
    public abstract class View<T>
    {
        internal abstract T Get();
    }

    internal sealed class VarView<T> : View<T>
    {
        private readonly Var<T> var;
        internal VarView(Var<T> var) => this.var = var;
        internal override T Get() => var.Value;
    }

    /// <summary>
    /// Calls the mapping again only when the source value changes (by Equals), so the Docs it
    /// made, and the names of their controls, stay the same between renders.
    /// </summary>
    internal sealed class MapView<A, B> : View<B>
    {
        private readonly FSharpFunc<A, B> mapping;
        private readonly View<A> source;
        private bool computed;
        private A lastSource;
        private B lastResult;

        internal MapView(FSharpFunc<A, B> mapping, View<A> source)
        {
            this.mapping = mapping;
            this.source = source;
        }

        internal override B Get()
        {
            A current = source.Get();
            lock (this)
            {
                if (!computed || !EqualityComparer<A>.Default.Equals(current, lastSource))
                {
                    lastResult = mapping.Invoke(current);
                    lastSource = current;
                    computed = true;
                }
                return lastResult;
            }
        }
    }

    public static class View
    {
        public static View<B> Map<A, B>(FSharpFunc<A, B> mapping, View<A> source) => new MapView<A, B>(mapping, source);
    }

    public sealed class Attr
    {
        internal readonly string Name, Value;

        private Attr(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public static Attr Create(string name, string value) => new Attr(name, value);
    }

    /// <summary>Collects the HTML of one render and the form controls met on the way.</summary>
    internal sealed class Renderer
    {
        internal readonly StringBuilder Html = new StringBuilder();
        internal readonly List<Control> Controls = new List<Control>();

        internal Renderer Append(string html)
        {
            Html.Append(html);
            return this;
        }

        internal Renderer Text(string text) => Append(WebUtility.HtmlEncode(text));

        internal Renderer Attribute(string name, string value) =>
            Append(" " + name + "=\"" + WebUtility.HtmlEncode(value) + "\"");
    }

    public abstract class Doc
    {
        internal abstract void Render(Renderer renderer);

        public static Elt Element(string tag, IEnumerable<Attr> attributes, IEnumerable<Doc> children) =>
            new Elt(tag, attributes, children);

        public static Doc TextNode(string text) => new TextDoc(text);
    }

    internal sealed class TextDoc : Doc
    {
        private readonly string text;
        internal TextDoc(string text) => this.text = text;
        internal override void Render(Renderer renderer) => renderer.Text(text);
    }

    public class Elt : Doc
    {
        internal readonly string Tag;
        internal readonly Attr[] Attributes;
        private readonly Doc[] children;

        internal Elt(string tag, IEnumerable<Attr> attributes, IEnumerable<Doc> children)
        {
            Tag = tag;
            Attributes = attributes.ToArray();
            this.children = children.ToArray();
        }

        internal Renderer RenderAttributes(Renderer renderer)
        {
            foreach (Attr attribute in Attributes)
            {
                renderer.Attribute(attribute.Name, attribute.Value);
            }
            return renderer;
        }

        internal override void Render(Renderer renderer)
        {
            // The page body sits in the page's one form, and forms cannot nest: a caller's form
            // becomes a plain container.
            string tag = Tag == "form" ? "div" : Tag;
            RenderAttributes(renderer.Append("<" + tag)).Append(">");
            foreach (Doc child in children)
            {
                child.Render(renderer);
            }
            renderer.Append("</" + tag + ">");
        }
    }

    /// <summary>
    /// An element taking part in the form post. Its name, "ws" and a process-wide number, stays
    /// the same as long as the element lives.
    /// </summary>
    internal abstract class Control : Elt
    {
        internal readonly string Name = "ws" + Changes.NextId();

        protected Control(string tag, IEnumerable<Attr> attributes) : base(tag, attributes, new Doc[0])
        {
        }

        /// <summary>Sets the control's Var from the posted form.</summary>
        internal abstract void Apply(NameValueCollection form);

        /// <summary>Writes the element; called with "&lt;tag" already written.</summary>
        protected abstract void RenderRest(Renderer renderer);

        internal override void Render(Renderer renderer)
        {
            renderer.Controls.Add(this);
            RenderRest(renderer.Append("<" + Tag));
        }

        protected static void SetIfChanged<T>(Var<T> var, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(var.Value, value))
            {
                var.Value = value;
            }
        }
    }

    internal sealed class InputControl : Control
    {
        private readonly Var<string> var;

        internal InputControl(IEnumerable<Attr> attributes, Var<string> var) : base("input", attributes) => this.var = var;

        internal override void Apply(NameValueCollection form)
        {
            if (form[Name] != null)
            {
                SetIfChanged(var, form[Name]);
            }
        }

        protected override void RenderRest(Renderer renderer) =>
            RenderAttributes(renderer.Attribute("name", Name)).Attribute("value", var.Value ?? "").Append(">");
    }

    /// <summary>A submit button: posting its name runs its callback.</summary>
    internal sealed class ButtonControl : Control
    {
        private readonly string caption;
        private readonly FSharpFunc<Unit, Unit> callback;

        internal ButtonControl(string caption, IEnumerable<Attr> attributes, FSharpFunc<Unit, Unit> callback) : base("button", attributes)
        {
            this.caption = caption;
            this.callback = callback;
        }

        internal override void Apply(NameValueCollection form)
        {
        }

        internal bool Clicked(NameValueCollection form) => form[Name] != null;

        internal void Click() => callback.Invoke(null);

        protected override void RenderRest(Renderer renderer) =>
            RenderAttributes(renderer.Attribute("name", Name).Attribute("value", caption)).Append(">").Text(caption).Append("</button>");
    }

    /// <summary>A select whose options post their index in the option list.</summary>
    internal sealed class SelectControl<T> : Control
    {
        private readonly FSharpFunc<T, string> label;
        private readonly T[] options;
        private readonly Var<T> var;

        internal SelectControl(IEnumerable<Attr> attributes, FSharpFunc<T, string> label, IEnumerable<T> options, Var<T> var) : base("select", attributes)
        {
            this.label = label;
            this.options = options.ToArray();
            this.var = var;
        }

        internal override void Apply(NameValueCollection form)
        {
            if (int.TryParse(form[Name], out int index) && index >= 0 && index < options.Length)
            {
                SetIfChanged(var, options[index]);
            }
        }

        protected override void RenderRest(Renderer renderer)
        {
            RenderAttributes(renderer.Attribute("name", Name)).Append(">");
            for (int index = 0; index < options.Length; index++)
            {
                bool selected = EqualityComparer<T>.Default.Equals(var.Value, options[index]);
                renderer.Append("<option").Attribute("value", index.ToString()).Append(selected ? " selected>" : ">")
                    .Text(label.Invoke(options[index])).Append("</option>");
            }
            renderer.Append("</select>");
        }
    }

    /// <summary>
    /// A radio button: the radios of one Var share the group name "wsvar" and the Var's number,
    /// and each posts its own name as its value.
    /// </summary>
    internal sealed class RadioControl<T> : Control
    {
        private readonly T value;
        private readonly Var<T> var;

        internal RadioControl(IEnumerable<Attr> attributes, T value, Var<T> var) : base("input", attributes)
        {
            this.value = value;
            this.var = var;
        }

        private string Group => "wsvar" + var.Id;

        internal override void Apply(NameValueCollection form)
        {
            if (form[Group] == Name)
            {
                SetIfChanged(var, value);
            }
        }

        protected override void RenderRest(Renderer renderer)
        {
            bool isChecked = EqualityComparer<T>.Default.Equals(var.Value, value);
            RenderAttributes(renderer.Attribute("type", "radio").Attribute("name", Group).Attribute("value", Name))
                .Append(isChecked ? " checked>" : ">");
        }
    }

    /// <summary>Shows the view's current Doc.</summary>
    internal sealed class EmbedDoc<T> : Doc where T : Doc
    {
        private readonly View<T> view;
        internal EmbedDoc(View<T> view) => this.view = view;
        internal override void Render(Renderer renderer) => view.Get()?.Render(renderer);
    }

    /// <summary>Starts its async on the first render; shows nothing until the result is there.</summary>
    internal sealed class AsyncDoc<T> : Doc where T : Doc
    {
        private readonly FSharpAsync<T> work;
        private int started;
        private volatile Doc result;

        internal AsyncDoc(FSharpAsync<T> work) => this.work = work;

        internal override void Render(Renderer renderer)
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
            {
                FSharpAsync.StartAsTask(work, null, null).ContinueWith(task =>
                {
                    if (task.Status == TaskStatus.RanToCompletion)
                    {
                        result = task.Result;
                    }
                    Changes.Bump();
                });
            }
            result?.Render(renderer);
        }
    }
}

namespace WebSharper.UI.Next.Client
{
    /// <summary>The controls and reactive parts of a page.</summary>
    public static class Doc
    {
        public static Elt Input(IEnumerable<Attr> attributes, Var<string> var) => new InputControl(attributes, var);

        public static Elt Button(string caption, IEnumerable<Attr> attributes, FSharpFunc<Unit, Unit> callback) =>
            new ButtonControl(caption, attributes, callback);

        public static Elt Select<T>(IEnumerable<Attr> attributes, FSharpFunc<T, string> label, Microsoft.FSharp.Collections.FSharpList<T> options, Var<T> var) =>
            new SelectControl<T>(attributes, label, options, var);

        public static Elt Radio<T>(IEnumerable<Attr> attributes, T value, Var<T> var) => new RadioControl<T>(attributes, value, var);

        public static Next.Doc EmbedView<T>(View<T> view) where T : Next.Doc => new EmbedDoc<T>(view);

        public static Next.Doc BindView<T, D>(FSharpFunc<T, D> render, View<T> view) where D : Next.Doc =>
            new EmbedDoc<D>(View.Map(render, view));

        public static Next.Doc Async<T>(FSharpAsync<T> work) where T : Next.Doc => new AsyncDoc<T>(work);
    }
}
