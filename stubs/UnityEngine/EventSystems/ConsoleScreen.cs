// Stand-in for the screen, mouse and keyboard: console commands that show the UI and send input through the event system.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class ConsoleScreen
    {
        private static readonly Queue<(string title, Action<string> answer)> s_questions = new Queue<(string, Action<string>)>();

        // A question, such as a file dialog's: the next line answers it instead of being a command.
        public static void Ask(string title, Action<string> answer)
        {
            Console.Out.WriteLine(title);
            s_questions.Enqueue((title, answer));
        }

        // Runs one line and gives what it prints; a command that fails gives why.
        public static string Execute(string line)
        {
            try
            {
                return Run(line);
            }
            catch (Exception e)
            {
                return line.Trim() + ": " + e.Message;
            }
        }

        private static string Run(string line)
        {
            if (s_questions.Count > 0)
            {
                s_questions.Dequeue().answer(line.Trim());
                return "";
            }
            var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return "";
            var arg = parts.Length > 1 ? parts[1] : "";
            var rest = parts.Length > 2 ? parts[2] : "";
            switch (parts[0])
            {
                case "tree":
                    return Tree();
                case "click":
                    return Click(arg, rest);
                case "type":
                    return Type(arg, rest);
                case "set":
                    return Set(arg, rest);
                case "key":
                    if (!Enum.TryParse(arg, true, out KeyCode key))
                        return "unknown key " + arg;
                    Input.PressKey(key, rest.Length > 0 ? Number(rest) : 0f);
                    return "";
                case "mouse":
                    return Mouse(arg, rest);
                case "scene":
                    return Scene(arg, rest.Length > 0 ? int.Parse(rest, CultureInfo.InvariantCulture) : 2);
                case "drag":
                    return Drag(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
                case "wait":
                    Host.RunPaced(Number(arg));
                    return "";
                default:
                    return "unknown command: " + parts[0] + " (tree, scene, click, drag, type, set, key, mouse, wait)";
            }
        }

        private static float Number(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // The second and later siblings of one name get #N.
        private static string PathOf(Transform t)
        {
            var n = t.parent == null ? 1 : t.parent.children.TakeWhile(c => c != t).Count(c => c.name == t.name) + 1;
            var name = n > 1 ? t.name + "#" + n : t.name;
            return t.parent == null ? name : PathOf(t.parent) + "/" + name;
        }

        private static IEnumerable<GameObject> ActiveUI()
        {
            return SceneRoots.AllGameObjects().Where(g => g.activeInHierarchy && g.transform is RectTransform);
        }

        // The active object whose path is PATH, or ends with /PATH; NAME#N is the N-th sibling of that name, NAME any of them.
        private static GameObject Find(string path, IEnumerable<GameObject> objects = null)
        {
            path = Regex.Replace(path, "#1(?=/|$)", "");
            var paths = (objects ?? ActiveUI()).Select(g => (g, p: PathOf(g.transform)))
                .SelectMany(x => new[] { x, (x.g, p: Regex.Replace(x.p, "#[0-9]+(?=/|$)", "")) }).ToList();
            return paths.FirstOrDefault(x => x.p == path).g ?? paths.FirstOrDefault(x => x.p.EndsWith("/" + path)).g;
        }

        private static string Describe(GameObject g)
        {
            var sb = new StringBuilder();
            foreach (var c in g.components)
            {
                switch (c)
                {
                    case TMP_InputField f:
                        sb.Append(" [input \"").Append(f.text).Append("\"]");
                        break;
                    case TMP_Dropdown d:
                        sb.Append(" [dropdown ").Append(d.value).Append(": ")
                            .Append(string.Join(" | ", d.options.Select(o => o.text))).Append(']');
                        break;
                    case Toggle t:
                        sb.Append(t.isOn ? " [toggle on]" : " [toggle off]");
                        break;
                    case Slider s:
                        sb.Append(" [slider ").Append(s.value.ToString(CultureInfo.InvariantCulture)).Append(" in ")
                            .Append(s.minValue.ToString(CultureInfo.InvariantCulture)).Append("..")
                            .Append(s.maxValue.ToString(CultureInfo.InvariantCulture)).Append(']');
                        break;
                    case Button _:
                        sb.Append(" [button]");
                        break;
                    case TMP_Text text when !IsInsideField(g):
                        sb.Append(" \"").Append(text.text).Append('"');
                        break;
                    case Text text:
                        sb.Append(" \"").Append(text.text).Append('"');
                        break;
                    case IPointerClickHandler _ when !(c is Selectable):
                    case IPointerDownHandler _ when !(c is Selectable):
                        sb.Append(" [clickable]");
                        break;
                }
                if (c is Selectable sel && !sel.interactable)
                    sb.Append(" (disabled)");
            }
            return sb.ToString();
        }

        private static bool IsInsideField(GameObject g)
        {
            return g.GetComponentInParent<TMP_InputField>() != null;
        }

        private static string Tree()
        {
            var sb = new StringBuilder();
            foreach (var g in ActiveUI())
                sb.Append(PathOf(g.transform)).Append(Describe(g)).Append('\n');
            return sb.ToString();
        }

        // The scene objects under PATH to DEPTH levels: active, world position and rotation, a skinned mesh's blend shapes.
        private static string Scene(string path, int depth)
        {
            var g = Find(path, SceneRoots.AllGameObjects());
            if (g == null)
                return "no object " + path;
            var sb = new StringBuilder();
            SceneLines(g.transform, depth, sb);
            return sb.ToString();
        }

        private static void SceneLines(Transform t, int depth, StringBuilder sb)
        {
            sb.Append(PathOf(t)).Append(t.gameObject.activeSelf ? " active" : " inactive")
                .Append(" position ").Append(t.position).Append(" rotation ").Append(t.eulerAngles);
            foreach (var r in t.GetComponents<SkinnedMeshRenderer>())
            {
                sb.Append(r.enabled ? " [skinned mesh on" : " [skinned mesh off");
                for (var i = 0; r.sharedMesh != null && i < r.sharedMesh.blendShapeCount; i++)
                {
                    if (r.GetBlendShapeWeight(i) != 0f)
                        sb.Append(' ').Append(r.sharedMesh.GetBlendShapeName(i)).Append('=').Append(r.GetBlendShapeWeight(i).ToString(CultureInfo.InvariantCulture));
                }
                sb.Append(']');
            }
            sb.Append('\n');
            for (var i = 0; depth > 0 && i < t.childCount; i++)
                SceneLines(t.GetChild(i), depth - 1, sb);
        }

        private static PointerEventData Pointer(GameObject g, int button)
        {
            var rt = (RectTransform)g.transform;
            var p = rt.TransformPoint(rt.rect.center);
            var screen = new Vector2(p.x, p.y);
            return new PointerEventData(EventSystem.current)
            {
                position = screen,
                pressPosition = screen,
                pointerId = -1 - button,
                button = (PointerEventData.InputButton)button
            };
        }

        private static string Click(string path, string seconds)
        {
            var g = Find(path);
            if (g == null)
                return "no active object " + path;
            var data = Pointer(g, 0);
            // The events go straight to the object named by the path, with no raycast, so an
            // object covered by another or with no raycast target is still pressed and clicked;
            // Unity's input module sends them to the topmost raycast hit under the pointer.
            var pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(g, data, (h, e) => h.OnPointerDown((PointerEventData)e)) ?? g;
            if (seconds.Length > 0)
                Host.RunPaced(Number(seconds));
            data.pointerPress = pressed;
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(pressed, data, (h, e) => h.OnPointerUp((PointerEventData)e));
            var clicked = ExecuteEvents.ExecuteHierarchy<IPointerClickHandler>(g, data, (h, e) => h.OnPointerClick((PointerEventData)e));
            return clicked == null && pressed == g && g.GetComponent<IPointerDownHandler>() == null ? "nothing to click at " + path : "";
        }

        // What the pointer is over: the topmost UI object with an event handler (the plain prefabs have no layout, so a bare
        // graphic would cover what sits beside it in Unity), else the nearest collider through the main camera.
        private static GameObject Hit(Vector2 p, out Camera camera)
        {
            camera = null;
            var ui = ActiveUI().LastOrDefault(g => g.GetComponent<IEventSystemHandler>() != null && !(g.GetComponent<Graphic>() is Graphic gr && !gr.raycastTarget)
                && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)g.transform, p));
            if (ui != null)
                return ui;
            camera = Camera.main;
            return camera != null && Physics.Raycast(camera.ScreenPointToRay(p), out var hit) ? hit.collider.gameObject : null;
        }

        // Down at X1 Y1, begin drag, a drag each frame on the way to X2 Y2, end drag and up, as the input module sends them.
        private static string Drag(string[] a)
        {
            if (a.Length < 5)
                return "usage: drag X1 Y1 X2 Y2 [SECONDS]";
            var from = new Vector2(Number(a[1]), Number(a[2]));
            var to = new Vector2(Number(a[3]), Number(a[4]));
            var seconds = a.Length > 5 ? Number(a[5]) : 0.2f;
            var g = Hit(from, out var camera);
            if (g == null)
                return "nothing under the pointer at " + a[1] + " " + a[2];
            var data = new PointerEventData(EventSystem.current) { position = from, pressPosition = from, pressEventCamera = camera, enterEventCamera = camera };
            Input.mousePosition = from;
            Input.PressKey(KeyCode.Mouse0, seconds);
            var pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(g, data, (h, e) => h.OnPointerDown((PointerEventData)e)) ?? g;
            data.pointerPress = pressed;
            // The drag handler is chosen at press time and OnBeginDrag is sent before any
            // movement, with no drag threshold and no OnInitializePotentialDrag, unlike Unity's
            // input module, which begins a drag only once the pointer has moved past the
            // threshold.
            var dragged = data.pointerDrag = ExecuteEvents.ExecuteHierarchy<IDragHandler>(g, data, (h, e) => { });
            if (dragged != null)
            {
                data.dragging = true;
                ExecuteEvents.Execute<IBeginDragHandler>(dragged, data, (h, e) => h.OnBeginDrag((PointerEventData)e));
            }
            var start = Time.time;
            Host.RunPaced(seconds, () =>
            {
                var p = Vector2.Lerp(from, to, (Time.time - start) / seconds);
                data.delta = p - data.position;
                data.position = p;
                Input.mousePosition = p;
                if (dragged != null)
                    ExecuteEvents.Execute<IDragHandler>(dragged, data, (h, e) => h.OnDrag((PointerEventData)e));
            });
            if (dragged != null)
            {
                ExecuteEvents.Execute<IEndDragHandler>(dragged, data, (h, e) => h.OnEndDrag((PointerEventData)e));
                data.dragging = false;
            }
            // No drop event is sent to the object under the release point, whereas Unity's input
            // module sends OnDrop there when a drag ends.
            ExecuteEvents.ExecuteHierarchy<IPointerUpHandler>(pressed, data, (h, e) => h.OnPointerUp((PointerEventData)e));
            return dragged == null ? "nothing to drag at " + PathOf(g.transform) : "";
        }

        private static string Type(string path, string text)
        {
            var g = Find(path);
            var field = g == null ? null : g.GetComponentInChildren<TMP_InputField>();
            if (field == null)
                return "no input field at " + path;
            // The field is never selected or focused and the text arrives whole, and both end-edit
            // and submit fire, as on pressing Enter; typing in Unity first selects the field and
            // changes the text one character at a time.
            field.text = text;
            field.onEndEdit.Invoke(text);
            field.onSubmit.Invoke(text);
            return "";
        }

        private static string Set(string path, string value)
        {
            var g = Find(path);
            if (g == null)
                return "no active object " + path;
            if (g.GetComponent<Slider>() is Slider s)
            {
                s.value = Number(value);
            }
            else if (g.GetComponent<TMP_Dropdown>() is TMP_Dropdown d)
            {
                var i = d.options.FindIndex(o => o.text == value);
                d.value = i >= 0 ? i : int.Parse(value, CultureInfo.InvariantCulture);
            }
            else if (g.GetComponent<Toggle>() is Toggle t)
            {
                t.isOn = value == "on" || value == "true" || value == "1";
            }
            else
            {
                return "nothing to set at " + path;
            }
            return "";
        }

        private static string Mouse(string button, string rest)
        {
            var b = button == "right" ? 1 : button == "middle" ? 2 : button == "left" ? 0 : int.Parse(button, CultureInfo.InvariantCulture);
            var xy = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (xy.Length == 2)
                Input.mousePosition = new Vector3(Number(xy[0]), Number(xy[1]), 0f);
            Input.PressKey(KeyCode.Mouse0 + b);
            return "";
        }
    }
}
