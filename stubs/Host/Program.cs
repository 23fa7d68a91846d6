// The console that plays the Unity Editor's part: it reads commands (one a line, `#` starts a
// comment) from the file named as its argument or from standard input, and does what the editor
// and the inspector would. See README.md for the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CodingSeb.ExpressionEvaluator;
using GamePlugins.InspectorEnhance;
using GamePlugins.InspectorEnhance.Editor;
using StandIn;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

public class EditorConsole
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public object Inspected { get; private set; }

    public static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        EditorConsole console = new EditorConsole();
        for (string line = input.ReadLine(); line != null; line = input.ReadLine())
        {
            console.Execute(line);
        }
        // As the editor does when it quits, the assets marked dirty are written.
        AssetDatabase.SaveAssets();
    }

    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return;
        }
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        double seconds = 0.1;
        EditorLoop.Guard(() =>
        {
            switch (words[0])
            {
                case "menu":
                    MethodInfo item = typeof(SkillEditor).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        .First(m => m.GetCustomAttribute<MenuItem>() is MenuItem menu && (menu.menuItem == rest || menu.menuItem.EndsWith(rest)));
                    EditorLoop.Invoke(item, null, null);
                    break;
                case "inspect":
                    Inspect(rest);
                    break;
                case "show":
                    Show();
                    break;
                case "options":
                    Print(Call(Member(rest).GetCustomAttribute<ValueDropdownAttribute>().ValuesGetter));
                    break;
                case "set":
                    string[] parts = rest.Split(' ', 2);
                    Set(parts[0], parts.Length > 1 ? parts[1] : "");
                    break;
                case "click":
                    Click(rest.Split(' ', 2));
                    break;
                case "png":
                    string[] png = rest.Split(' ', 2);
                    File.WriteAllBytes(png[1], ((Texture2D)Get(Member(png[0]))).EncodeToPNG());
                    break;
                case "play":
                    Play();
                    break;
                case "stop":
                    EditorLoop.Stop();
                    break;
                case "wait":
                    seconds = double.Parse(rest, CultureInfo.InvariantCulture);
                    break;
                case "scene":
                    GameObject.Roots.ToList().ForEach(root => PrintObject(root.transform, "", rest));
                    break;
                case "ui":
                    Ui(rest.Split(' '));
                    break;
                default:
                    throw new ArgumentException("unknown command " + words[0]);
            }
        });
        // Each command is followed by a fixed stretch of simulated editor time, 0.1 seconds unless
        // a wait command in that line set another value. The Unity Editor instead keeps updating
        // on its own between actions.
        EditorLoop.Run(seconds);
    }

    private void Inspect(string name)
    {
        Inspected = EditorWindow.Windows.OfType<InspectorEnhanceMenuEditorWindow>().SelectMany(w => w.MenuTree.MenuItems)
            .FirstOrDefault(i => i.Name == name)?.Value ?? AssetDatabase.LoadAssetAtPath<Object>(name);
        foreach (MemberInfo member in AllMembers())
        {
            if (member.GetCustomAttribute<OnValueChangedAttribute>() is OnValueChangedAttribute changed && changed.InvokeOnInitialize)
            {
                Call(changed.Action);
            }
        }
    }

    private IEnumerable<MemberInfo> AllMembers()
    {
        for (Type type = Inspected.GetType(); type != typeof(ScriptableObject) && type != null; type = type.BaseType)
        {
            foreach (MemberInfo member in type.GetMembers(Members))
            {
                yield return member;
            }
        }
    }

    private MemberInfo Member(string name)
    {
        return AllMembers().First(m => m.Name == name && (m is FieldInfo || m is PropertyInfo));
    }

    private void Show()
    {
        foreach (MemberInfo member in AllMembers().Where(Visible))
        {
            string label = member.GetCustomAttribute<LabelTextAttribute>()?.Text ?? member.Name;
            string disabled = Holds(member.GetCustomAttribute<EnableIfAttribute>()?.Condition) ? "" : " [disabled]";
            if (member is MethodInfo && member.GetCustomAttribute<ButtonAttribute>() is ButtonAttribute button)
            {
                Console.WriteLine("[button] " + button.Name + " (" + member.Name + ")" + disabled);
            }
            else if (member.GetCustomAttribute<ShowInInspectorAttribute>() != null || member.GetCustomAttribute<SerializeField>() != null
                || member is FieldInfo field && field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute)) && Serializable(field.FieldType))
            {
                Console.WriteLine(label + " (" + member.Name + ") = " + Format(Get(member)) + disabled);
            }
        }
    }

    private static bool Serializable(Type type)
    {
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsValueType && type.Namespace == "UnityEngine"
            || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && Serializable(type.GetGenericArguments()[0]);
    }

    private void Set(string name, string text)
    {
        MemberInfo member = Member(name);
        if (!Enabled(member))
        {
            Console.WriteLine("disabled: " + name);
            return;
        }
        object value = Parse(text, member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType);
        if (member is FieldInfo field)
        {
            field.SetValue(Inspected, value);
        }
        else
        {
            ((PropertyInfo)member).SetValue(Inspected, value);
        }
        string handler = member.GetCustomAttribute<OnValueChangedAttribute>()?.Action ?? member.GetCustomAttribute<OnCollectionChangedAttribute>()?.After;
        if (handler != null)
        {
            Call(handler);
        }
    }

    private void Click(string[] words)
    {
        MethodInfo method = AllMembers().OfType<MethodInfo>().First(m => m.Name == words[0] && (m.IsPublic || m.IsDefined(typeof(ButtonAttribute))));
        if (!Enabled(method))
        {
            Console.WriteLine("disabled: " + method.Name);
            return;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object result = EditorLoop.Invoke(method, Inspected, parameters.Select(p => Parse(words[1], p.ParameterType)).ToArray());
        if (method.ReturnType != typeof(void) && method.ReturnType != typeof(ET.ETTask))
        {
            Print(result);
        }
    }

    private bool Visible(MemberInfo member)
    {
        return Holds(member.GetCustomAttribute<ShowIfAttribute>()?.Condition);
    }

    private bool Enabled(MemberInfo member)
    {
        return Visible(member) && Holds(member.GetCustomAttribute<EnableIfAttribute>()?.Condition);
    }

    private bool Holds(string condition)
    {
        return condition == null || (bool)new Condition(Inspected).Evaluate(condition.TrimStart('@'));
    }

    private object Get(MemberInfo member)
    {
        return member is FieldInfo field ? field.GetValue(Inspected) : ((PropertyInfo)member).GetValue(Inspected);
    }

    private object Call(string method)
    {
        return EditorLoop.Invoke(AllMembers().OfType<MethodInfo>().First(m => m.Name == method), Inspected, null);
    }

    private static void Print(object result)
    {
        foreach (object item in result is IEnumerable items && !(result is string) ? items.Cast<object>() : new[] { result })
        {
            Console.WriteLine(Format(item));
        }
    }

    private static string Format(object value)
    {
        return value switch
        {
            null => "null",
            string text => text,
            Texture2D texture => texture.name + " " + texture.width + "x" + texture.height,
            Object asset => asset.name,
            IEnumerable items => string.Join("; ", items.Cast<object>().Select(Format)),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
    }

    private static object Parse(string text, Type type)
    {
        float[] numbers = type.IsValueType && type.Namespace == "UnityEngine" ? text.Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray() : null;
        if (text.Length == 0 && !type.IsValueType && !typeof(IList).IsAssignableFrom(type))
        {
            return null;
        }
        if (type == typeof(string))
        {
            return text;
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, text);
        }
        if (type == typeof(Vector2))
        {
            return new Vector2(numbers[0], numbers[1]);
        }
        if (type == typeof(Vector2Int))
        {
            return new Vector2Int((int)numbers[0], (int)numbers[1]);
        }
        if (typeof(Object).IsAssignableFrom(type))
        {
            return AssetDatabase.LoadAssetAtPath(text, type);
        }
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList list = (IList)Activator.CreateInstance(type);
            foreach (string item in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                list.Add(Parse(item, type.GetGenericArguments()[0]));
            }
            return list;
        }
        return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static void Play()
    {
        // Unity's Application.isPlaying is read-only and becomes true only on entering play mode.
        // Here play mode is just this flag, plus a scene built by hand below with no scene loaded.
        Application.isPlaying = true;
        GameEntry entry = new GameObject("GameEntry").AddComponent<GameEntry>();
        entry.PlayerGameObject = Role("Player");
        for (int i = 0; i < 5; i++)
        {
            entry.EnemyGameObjects.Add(Role("Enemy" + i));
        }
        entry.OriginLand = new GameObject("OriginLand");
        entry.OriginLand.AddComponent<SpriteRenderer>();
        Text(entry.OriginLand);
        entry.OriginLand.SetActive(false);
        entry.EnvRoot = new GameObject("EnvRoot");
        entry.SkillPrefab = new GameObject("SkillPrefab");
        entry.SkillPrefab.AddComponent<Animator>();
        entry.SkillPrefab.AddComponent<EditorSkillView>();
        // In Unity a prefab is an asset and not part of the open scene. Here it is made as a scene
        // object and then taken off the root list, so the scene command does not print it.
        GameObject.Roots.Remove(entry.SkillPrefab);
        entry.SkillRoot = new GameObject("SkillRoot").transform;
    }

    private static GameObject Role(string name)
    {
        GameObject role = new GameObject(name);
        role.AddComponent<Animator>();
        role.AddComponent<EditorRoleView>();
        Text(role);
        return role;
    }

    private static void Text(GameObject owner)
    {
        GameObject text = new GameObject("txt");
        text.transform.SetParent(owner.transform);
        text.AddComponent<TextMesh>();
    }

    private static void PrintObject(Transform transform, string parentPath, string prefix)
    {
        string path = parentPath + transform.gameObject.name;
        if (!transform.gameObject.activeSelf)
        {
            return;
        }
        if (path.StartsWith(prefix))
        {
            TextMesh text = transform.GetComponent<TextMesh>();
            Animator animator = transform.GetComponent<Animator>();
            Console.WriteLine(path + " " + transform.position + (text != null ? " text=" + text.text : "") + (animator != null ? " clip=" + EditorLoop.ClipOf(animator)?.name : ""));
        }
        transform.children.ToList().ForEach(child => PrintObject(child, path + "/", prefix));
    }

    private static void Ui(string[] words)
    {
        VisualElement root = EditorWindow.Windows.First(w => w.GetType().Name == words[0]).rootVisualElement;
        if (words.Length == 1)
        {
            PrintElement(root, "");
            return;
        }
        string[] target = words[1].Split('#');
        VisualElement element = All(root).Where(e => e.name == target[0]).ElementAt(target.Length > 1 ? int.Parse(target[1]) - 1 : 0);
        if (words.Length == 2)
        {
            PrintElement(element, "");
            return;
        }
        float[] numbers = words.Skip(3).SelectMany(n => n.Split(',')).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        Vector2 at = element.worldBound.position + (numbers.Length > 1 ? new Vector2(numbers[0], numbers[1]) : Vector2.zero);
        switch (words[2])
        {
            case "click":
                ((Button)element).clicked?.Invoke();
                break;
            case "down":
                element.SendEvent(new MouseDownEvent { mousePosition = at });
                break;
            case "move":
                element.SendEvent(new MouseMoveEvent { mousePosition = at });
                break;
            case "up":
                element.SendEvent(new MouseUpEvent { mousePosition = at });
                break;
            case "wheel":
                element.SendEvent(new WheelEvent { mousePosition = at, delta = new Vector3(0, numbers[0]) });
                break;
            case "value" when element is Slider slider:
                slider.value = numbers[0];
                break;
            case "value":
                ((BaseField<Vector2>)element).value = (Vector2)Parse(words[3], typeof(Vector2));
                break;
        }
    }

    private static IEnumerable<VisualElement> All(VisualElement element)
    {
        return element.Children().SelectMany(All).Prepend(element);
    }

    private static void PrintElement(VisualElement element, string indent)
    {
        string text = element is TextElement textElement ? " \"" + textElement.text + "\"" : "";
        string value = element is Slider slider ? " value=" + Format(slider.value) : element is BaseField<Vector2> field ? " value=" + field.value : "";
        Texture2D image = element.style.backgroundImage.value.texture;
        Console.WriteLine(indent + element.name + " (" + element.GetType().Name + ")" + text + value + " " + element.worldBound + (image != null ? " image=" + image.width + "x" + image.height : ""));
        foreach (VisualElement child in element.Children())
        {
            PrintElement(child, indent + "  ");
        }
    }

    /// <summary>The inspector's evaluator of `@` conditions, with the inspected object's members in reach and enums compared by value.</summary>
    private class Condition : ExpressionEvaluator
    {
        private static IList<IDictionary<ExpressionOperator, Func<object, object, object>>> operators;

        public Condition(object context) : base(context)
        {
            OptionAllowNonPublicMembersAccess = true;
            context.GetType().Assembly.GetTypes().ToList().ForEach(Types.Add);
        }

        protected override IList<IDictionary<ExpressionOperator, Func<object, object, object>>> OperatorsEvaluations => operators ??= base.OperatorsEvaluations
            .Select(level => level.TryGetValue(ExpressionOperator.Equal, out Func<object, object, object> equal)
                ? new Dictionary<ExpressionOperator, Func<object, object, object>>(level) { [ExpressionOperator.Equal] = (left, right) => left is Enum ? Equals(left, right) : equal(left, right) }
                : level)
            .ToList();
    }
}
