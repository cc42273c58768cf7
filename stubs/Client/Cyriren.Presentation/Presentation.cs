// Stand-in for the client presentation library (Cyriren.Presentation.dll) that a module's generated
// client code compiles against; the client application that shows the pages is not part of this
// project. It holds only the types and members that the generated code uses, so that the code
// compiles and loads; it draws nothing.
using Cyriren.Presentation.Elements;
using Cyriren.Search;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren
{
    /// <summary>The entry point of a module's client assembly.</summary>
    public interface IPlugin
    {
        void ConfigureServices(IServiceCollection services);

        void Start();

        void Stop();
    }
}

namespace Cyriren.Presentation
{
    public static class Service<T> where T : class
    {
        public static T? Instance { get; set; }

        public static T GetInstance() => Instance ?? throw new InvalidOperationException($"No {typeof(T).Name} is set.");
    }

    public abstract class Controller<TElement> where TElement : Element
    {
        public TElement Element { get; set; } = null!;

        protected virtual void Start()
        {
        }

        protected virtual void Finish()
        {
        }

        protected void TrackMessages<TMessage>(Action<TMessage> handler)
        {
        }
    }

    public static class ControllerServiceCollectionExtensions
    {
        public static IServiceCollection AddController(this IServiceCollection services, Type controllerType)
            => services.AddTransient(controllerType);
    }

    public static class Dispatcher
    {
        public static void RunOnMainThread(Action action) => action();
    }

    public static class ModelManager
    {
        public static void RegisterModelConverter<TModel, TItem>(Func<TModel, TItem> converter)
        {
        }

        public static void PublishModelUpdated(object model)
        {
        }
    }

    public static class Navigation
    {
        public static void ShowPage(Page page)
        {
        }
    }

    public class Application
    {
        public RootPage? RootPage { get; set; }
    }
}

namespace Cyriren.Presentation.Messages
{
    public class ModelCreatedMessage<T>(T model)
    {
        public T Model { get; } = model;
    }
}

namespace Cyriren.Presentation.Elements
{
    public class Element
    {
        public bool Hidden { get; set; }
    }

    public class Elements<T> : List<T>
    {
        public void AddRange(params T[] items) => base.AddRange(items);
    }

    public class Page : Element
    {
        public string? Title { get; set; }

        public Elements<Element> Content { get; } = [];
    }

    public class ActionPanel : Element
    {
        public List<Button> Buttons { get; } = [];
    }

    public class Label(string text) : Element
    {
        public string Text { get; set; } = text;
    }

    public enum ButtonStyle
    {
        Default,
        DangerFilled
    }

    public class Button(string text) : Element
    {
        public string Text { get; set; } = text;

        public ButtonStyle Style { get; set; }

        public Action? ActionDelegate { get; set; }

        public Func<Task>? AsyncActionDelegate { get; set; }

        public Func<ActionForm>? CreateActionFormDelegate { get; set; }
    }

    public class ActionForm : Page
    {
        public ActionPanel FooterActionPanel { get; } = new();

        public void Close()
        {
        }
    }

    public abstract class EditFormPage<T>(T? model) : Page where T : class
    {
        public T Model { get; set; } = model!;

        public Button DeleteButton { get; } = new("Delete");

        public Func<T>? CreateModelDelegate { get; set; }

        public Func<T, Task>? SaveDelegate { get; set; }

        protected virtual void Setup()
        {
        }

        protected virtual void UpdateModel()
        {
        }
    }

    public class ViewPage : Page
    {
        public Button DeleteButton { get; } = new("Delete");

        public Func<Task>? LoadDelegate { get; set; }
    }

    public class Filtering<TItem>
    {
        public object? FilterModel { get; set; }

        public void ShowFilterPanel(bool hideSearchButton = false)
        {
        }

        public void SetupSearchEngineFlexFilter(Action<SearchEngineFlexFilter<TItem>> setup) => setup(new SearchEngineFlexFilter<TItem>());
    }

    public class SearchEngineFlexFilter<TItem>
    {
        public ISearchContext? SearchContext { get; set; }

        public Elements<string> TokenNamesForSearch { get; } = [];

        public Elements<string> TokenNamesToLoad { get; } = [];

        public SortTokenInfo? DocumentsSortTokenInfo { get; set; }

        public Func<IDocument, TItem>? ConvertDocumentToModelDelegate { get; set; }

        public Func<string, List<QueryToken>>? BuildNewTokensFromPatternDelegate { get; set; }
    }

    public class DataSource<TItem>
    {
        public List<TItem> Models { get; } = [];

        public void SetupPaging(int pageSize)
        {
        }

        public void Refresh()
        {
        }

        public void Remove(TItem item) => Models.Remove(item);

        public void Insert(int index, TItem item) => Models.Insert(index, item);
    }

    public class ListPage<TItem> : Page
    {
        public Filtering<TItem> Filtering { get; } = new();

        public ActionPanel HeaderActionPanel { get; } = new();

        public DataSource<TItem> DataSource { get; } = new();

        public TItem? SelectedModel { get; set; }

        public Func<TItem, Page>? CreateItemPageDelegate { get; set; }

        public void RegisterBuildItemDelegate(Func<TItem, Item> buildItem)
        {
        }
    }

    public class Item;

    public class TextItem<T>(T model, Func<T, string?> getTextDelegate) : Item
    {
        public string? Text => getTextDelegate(model);
    }

    public class TextDescriptionItem<T>(T model, Func<T, string?> getTextDelegate, Func<T, string?> getDescriptionDelegate) : Item
    {
        public string? Text => getTextDelegate(model);

        public string? Description => getDescriptionDelegate(model);
    }

    public abstract class LabeledElement(string label) : Element
    {
        public string Label { get; } = label;
    }

    public abstract class Field<TValue>(string label) : LabeledElement(label)
    {
        public TValue? Value { get; set; }
    }

    public class TextInput(string label) : LabeledElement(label)
    {
        public string? Text { get; set; }
    }

    public class DateInput(string label) : Field<DateOnly?>(label);

    public class NumberInput(string label) : Field<long?>(label);

    public class DecimalInput(string label) : Field<decimal?>(label);

    public class Switcher(string label) : LabeledElement(label)
    {
        public bool On { get; set; }
    }

    public class TextField(string label) : LabeledElement(label)
    {
        public string? Text { get; set; }
    }

    public abstract class ItemsField<T, TValue>(string label) : Field<TValue>(label)
    {
        public string? EmptyText { get; set; }

        public Func<T, Page>? CreateItemPageDelegate { get; set; }

        public void RegisterBuildItemDelegate(Func<T, Item> buildItem)
        {
        }
    }

    public class ObjectEditor<T>(string label) : ItemsField<T, T>(label);

    public class CollectionEditor<T>(string label) : ItemsField<T, IReadOnlyList<T>>(label);

    public class ItemField<T>(string label) : ItemsField<T, T>(label);

    public class CollectionViewer<T>(string label) : ItemsField<T, IReadOnlyList<T>>(label);

    public enum PanelIconType
    {
        Circle
    }

    public class NavigationButton
    {
        public PanelIconType Icon { get; set; }

        public string? Text { get; set; }

        public Func<Page>? CreatePageDelegate { get; set; }
    }

    public class NavigationPanel : Element
    {
        public List<NavigationButton> NavigationButtons { get; } = [];
    }

    public class RootPage : Page
    {
        public NavigationPanel NavigationPanel { get; } = new();
    }
}
