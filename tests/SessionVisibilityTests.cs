using System;
using System.IO;
using StonewardsSessionVisibility;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

// The plug-in and the stand-ins keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class SessionVisibilityTests : IDisposable
{
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;

    public SessionVisibilityTests() => Console.SetOut(log);

    public void Dispose()
    {
        Console.SetOut(console);
        StoneWardsNetworkManager.Instance.StopHost();
        Engine.Reset();
    }

    private static SessionVisibilityPlugin LoadPlugin() => new GameObject("BepInEx_Manager").AddComponent<SessionVisibilityPlugin>();

    private static UISessionSettings OpenMenu()
    {
        GameObject menu = new GameObject("SessionMenu");
        menu.AddComponent<UIDocument>();
        return menu.AddComponent<UISessionSettings>();
    }

    private static VisualElement Find(UISessionSettings menu, string name) => menu.GetComponent<UIDocument>().rootVisualElement.Q<VisualElement>(name);
    private static Button Toggle(UISessionSettings menu) => (Button)Find(menu, "StonewardsSessionVisibilityToggle");

    [Fact]
    public void Start_a_loaded_plugin_puts_the_toggle_right_after_the_title_of_a_new_Session_menu()
    {
        LoadPlugin();
        UISessionSettings menu = OpenMenu();
        VisualElement header = Find(menu, "SessionHeader");
        Assert.Same(header, Toggle(menu).parent);
        Assert.Equal(header.IndexOf(Find(menu, "SessionTitleBar")) + 1, header.IndexOf(Toggle(menu)));
        Assert.Contains("initialized", log.ToString());
    }
}
