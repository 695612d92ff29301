/*
 * Tests views that copy Store values into UI components, and the translation lookup behind them.
 * Objects stay inactive until their fields are set, and a step runs their startup code. Dispose
 * clears loaded translations so tests do not share them.
 */
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibraryViewTests : EngineTest
{
    public override void Dispose()
    {
        Tr.Clear();
        base.Dispose();
    }

    [Fact]
    public void StringViewShowsTranslatedFormattedValue()
    {
        Tr.LoadFromString(".yes\nen yes\n.no\nen no");
        var store = new GameObject("views").AddComponent<Store>();
        // The capital in ".Yes" is carried onto the lowercase "yes" translation, giving "Yes".
        store.Set("answer", ".Yes");
        var g = new GameObject("label");
        g.SetActive(false);
        var view = g.AddComponent<StringView>();
        view.label = g.AddComponent<Text>();
        view.store = store;
        view.key = "answer";
        view.translate = view.format = true;
        view.formatString = "Answer: {0}";
        g.SetActive(true);
        Engine.Step(0.02f);
        Assert.Equal("Answer: Yes", view.label.text);

        store.Set("answer", ".no");
        // No step is needed here: the view updates as soon as the store changes.
        Assert.Equal("Answer: no", view.label.text);
    }

    [Fact]
    public void InputFieldViewShowsAndWritesBackTheValue()
    {
        var store = new GameObject("views").AddComponent<Store>();
        store.Set("name", "Ann");
        var g = new GameObject("field");
        g.SetActive(false);
        var view = g.AddComponent<StringToInputFieldView>();
        var field = view.inputField = g.AddComponent<InputField>();
        view.store = store;
        view.key = "name";
        g.SetActive(true);
        Engine.Step(0.02f);
        Assert.Equal("Ann", field.text);

        // Editing the field writes back to the store at once, and store changes flow back into the
        // field.
        field.text = "Bob";
        Assert.Equal("Bob", store.Get<string>("name"));
        store.Set("name", "Cy");
        Assert.Equal("Cy", field.text);
    }

    [Fact]
    public void TrTextTranslatesItsKeyOnStart()
    {
        Tr.LoadFromString(".title\nen the game");
        var g = new GameObject("title");
        var text = g.AddComponent<Text>();
        // TrText holds a key rather than text; the capital T in ".Title" capitalises "the game".
        g.AddComponent<TrText>().tr = ".Title";
        Engine.Step(0.02f);
        Assert.Equal("The game", text.text);
    }
}
