// The start: does the host's part and no more. It declares the scenes, runs the engine stand-in's frame loop and
// reads typed commands from standard input, one a line, the stand-in for a screen and a finger (README, "Player").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public static class Program
{
	const int DragSteps = 10;

	public static void Main(string[] args)
	{
		Scenes.Start(args.Length > 0 ? args[0] : Path.Combine(Environment.CurrentDirectory, "data"));
		string line;
		// Stops at the end of input, or once quit was requested, whether by a command or by the
		// game itself.
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
			Execute(line);
		// Quits only once, since a quit command has already done it.
		if (!Engine.QuitRequested)
			Engine.Quit();
	}

	/// <summary>Runs one typed command line; its answer and the log go to standard output.</summary>
	public static void Execute(string line)
	{
		// Only spaces separate words, and a run of them counts as one.
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		try
		{
			Command(words);
		}
		catch (Exception e)
		{
			// A failing command only prints its error, and the loop goes on. Reflection wraps
			// whatever an invoked method throws, so the inner message is shown. Missing words show
			// up here as an index error.
			Console.WriteLine("error: " + (e is TargetInvocationException && e.InnerException != null ? e.InnerException : e).Message);
		}
	}

	static void Command(string[] w)
	{
		switch (w[0])
		{
			case "tree":
				if (w.Length > 1)
					Tree(Get(w[1]), 0);
				else
					foreach (GameObject root in Engine.Roots)
						Tree(root, 0);
				break;
			case "click":
				Click(Get(w[1]));
				break;
			case "drag":
				Drag(Get(w[1]), new Vector2(Number(w[2]), Number(w[3])), w.Length > 4 ? Get(w[4]) : null);
				break;
			case "set":
				// The value is the rest of the line, rejoined with single spaces: "set Box a   b"
				// sets "a b".
				Set(Get(w[1]), string.Join(" ", w, 2, w.Length - 2));
				break;
			case "call":
				Call(Get(w[1]), w[2], w);
				break;
			case "wait":
				Engine.Run(w.Length > 1 ? Number(w[1]) : 1f);
				break;
			case "key":
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
				break;
			case "pause":
			case "resume":
				Engine.Pause(w[0] == "pause");
				break;
			case "quit":
				Engine.Quit();
				break;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				break;
		}
	}

	static float Number(string s)
	{
		// Uses the invariant culture, so "0.5" parses the same under any machine locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static GameObject Get(string path)
	{
		GameObject go = Engine.Find(path);
		if (go == null)
			throw new ArgumentException("no object " + path);
		return go;
	}

	/// <summary>The active objects under go: name, components and visible text, one a line, indented by depth.</summary>
	static void Tree(GameObject go, int depth)
	{
		// An inactive object hides its whole subtree.
		if (!go.activeInHierarchy)
			return;
		StringBuilder sb = new StringBuilder(new string(' ', depth * 2)).Append(go.name).Append(" [");
		string sep = "";
		foreach (Component c in go.GetComponents<Component>())
		{
			if (c is Transform)
				continue;
			sb.Append(sep).Append(c.GetType().Name);
			sep = ", ";
		}
		sb.Append(']');
		TMP_Text text = go.GetComponent<TMP_Text>();
		if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
			sb.Append(" \"").Append(text.text.Replace("\n", "\\n")).Append('"');
		Console.WriteLine(sb);
		for (int i = 0; i < go.transform.childCount; i++)
			Tree(go.transform.GetChild(i).gameObject, depth + 1);
	}

	static PointerEventData Pointer(Vector2 position)
	{
		PointerEventData data = new PointerEventData(null);
		data.position = position;
		data.pressPosition = position;
		return data;
	}

	static void Click(GameObject go)
	{
		PointerEventData data = Pointer(go.transform.position);
		// With no pointer-down handler, the object itself stands as the pressed one.
		data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler) ?? go;
		ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
		data.clickCount = 1;
		// The path where the click lands, taken before its handler runs (which may move the object, as a pool's despawn does).
		GameObject target = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
		string path = target != null ? Engine.PathOf(target) : null;
		ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
		Console.WriteLine(path != null ? "clicked " + path : "nothing to click at " + Engine.PathOf(go));
		Engine.Step();
	}

	/// <summary>Pointer down, begin drag, drag in steps, drop, end drag and up at the offset, a frame between steps.</summary>
	static void Drag(GameObject go, Vector2 offset, GameObject target)
	{
		Vector2 start = go.transform.position;
		PointerEventData data = Pointer(start);
		data.pointerPress = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
		data.dragging = true;
		data.pointerDrag = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.beginDragHandler) ?? go;
		for (int i = 1; i <= DragSteps; i++)
		{
			// The steps are evenly spaced: an offset of (100, 0) moves 10 per frame, and the last
			// step lands exactly on start + offset.
			Vector2 p = start + offset * ((float)i / DragSteps);
			data.delta = p - data.position;
			data.position = p;
			ExecuteEvents.ExecuteHierarchy(data.pointerDrag, data, ExecuteEvents.dragHandler);
			Engine.Step();
		}
		if (target == null)
			target = DropTargetAt(data.position, go);
		GameObject dropped = target == null ? null : ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.dropHandler);
		ExecuteEvents.ExecuteHierarchy(data.pointerDrag, data, ExecuteEvents.endDragHandler);
		data.dragging = false;
		// Nothing may have taken pointer down, so the up event falls back to the dragged object.
		ExecuteEvents.ExecuteHierarchy(data.pointerPress ?? go, data, ExecuteEvents.pointerUpHandler);
		Console.WriteLine("dragged " + Engine.PathOf(go) + (dropped != null ? " onto " + Engine.PathOf(dropped) : ""));
		Engine.Step();
	}

	/// <summary>The last active object (drawn on top) whose rect holds the point and that takes a drop; not the dragged one.</summary>
	static GameObject DropTargetAt(Vector2 point, GameObject dragged)
	{
		GameObject found = null;
		List<GameObject> stack = new List<GameObject>(Engine.Roots);
		// Walks level by level from the front of the list, and a later match replaces an earlier
		// one.
		while (stack.Count > 0)
		{
			GameObject go = stack[0];
			stack.RemoveAt(0);
			// Skipping here also skips every child, so nothing inside the dragged object or an
			// inactive object can be a target.
			if (go == dragged || !go.activeInHierarchy)
				continue;
			RectTransform rt = go.transform as RectTransform;
			if (rt != null && go.GetComponent<IDropHandler>() != null && Inside(rt, point))
				found = go;
			for (int i = 0; i < go.transform.childCount; i++)
				stack.Add(go.transform.GetChild(i).gameObject);
		}
		return found;
	}

	static bool Inside(RectTransform rt, Vector2 point)
	{
		// Works in the rect's local space, so its rotation and scale count; points on the edges
		// are inside.
		Vector3 p = rt.InverseTransformPoint(point);
		Rect r = rt.rect;
		return p.x >= r.xMin && p.x <= r.xMax && p.y >= r.yMin && p.y <= r.yMax;
	}

	static void Set(GameObject go, string value)
	{
		Slider slider = go.GetComponent<Slider>();
		Toggle toggle = go.GetComponent<Toggle>();
		InputField input = go.GetComponent<InputField>();
		// If an object has more than one of these, Slider wins over Toggle, and Toggle over
		// InputField.
		if (slider != null)
			slider.value = Number(value);
		else if (toggle != null)
			toggle.isOn = bool.Parse(value);
		else if (input != null)
			input.text = value;
		else
			throw new ArgumentException("no Slider, Toggle or InputField at " + Engine.PathOf(go));
		Engine.Step();
	}

	/// <summary>Calls Component.Method(args...) on the object, the arguments converted to the parameter types.</summary>
	static void Call(GameObject go, string target, string[] w)
	{
		// Splits at the last dot, so "UnityEngine.UI.Slider.SetValue" gives the type
		// "UnityEngine.UI.Slider". With no dot, Substring throws and the command fails.
		int dot = target.LastIndexOf('.');
		string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
		Component component = null;
		foreach (Component c in go.GetComponents<Component>())
			if (c.GetType().Name == typeName || c.GetType().FullName == typeName)
				component = c;
		if (component == null)
			throw new ArgumentException("no " + typeName + " at " + Engine.PathOf(go));
		int count = w.Length - 3;
		foreach (MethodInfo m in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
		{
			ParameterInfo[] ps = m.GetParameters();
			// Calls the first method with the right name and argument count; a conversion error
			// does not move on to another overload.
			if (m.Name != methodName || ps.Length != count)
				continue;
			object[] args = new object[count];
			for (int i = 0; i < count; i++)
			{
				Type t = ps[i].ParameterType;
				// Enums are parsed by name, ignoring case; everything else goes through Convert,
				// so only convertible types such as numbers, bool and string work.
				args[i] = t.IsEnum ? Enum.Parse(t, w[3 + i], true) : Convert.ChangeType(w[3 + i], t, CultureInfo.InvariantCulture);
			}
			object result = m.Invoke(component, args);
			Console.WriteLine(m.ReturnType == typeof(void) ? "called " + target : target + " = " + result);
			Engine.Step();
			return;
		}
		throw new ArgumentException("no public method " + methodName + " with " + count + " argument(s) on " + typeName);
	}
}
