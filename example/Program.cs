// The engine host's part: builds the scene in code, applies each fighter's level-layer option from
// the command line and runs the frame loop at 60 frames a second until a fighter is down or a
// minute has passed. A Player fighter reads one line of standard input a frame.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

new GameObject("Main").AddComponent<Main>();
Unit[] fighters = { new GameObject("Apple").AddComponent<Apple>(), new GameObject("Pear").AddComponent<Pear>() };
fighters[1].transform.position = new Vector3(6f, 0f, 0f);
for (int index = 0; index < fighters.Length; ++index)
{
	ILevelLayerOptions options = (ILevelLayerOptions)fighters[index];
	string[] names = options.GetOptions();
	Console.WriteLine($"{fighters[index].gameObject.name} options: {string.Join(", ", names.Select((name, option) => $"{option} {name}"))}");
	if (index < args.Length)
	{
		options.ApplyOption(int.Parse(args[index]));
	}
	Console.WriteLine($"{fighters[index].gameObject.name} plays as {names[options.GetCurrentOption()]}");
}

int frame = 0;
Unit.onHit += (source, target, damage) => Console.WriteLine($"{frame / 60f:0.00}s {source.gameObject.name} hits {target.gameObject.name} for {damage}, {target.health} health left");
for (frame = 1; frame <= 3600; ++frame)
{
	if (fighters.Any(fighter => fighter.isPlayer))
	{
		// A line: horizontal and vertical axis, aim x and z, then 1 or 0 for each button held.
		string[] fields = (Console.ReadLine() ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
		float Field(int index) => index < fields.Length && float.TryParse(fields[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;
		Input.values["Horizontal"] = Field(0);
		Input.values["Vertical"] = Field(1);
		Input.mousePosition = new Vector3(Field(2), Field(3), 0f);
		Input.values["Fire1"] = Field(4);
		Input.values["Fire2"] = Field(5);
	}
	EngineLoop.Frame(1f / 60f);
	Unit down = fighters.FirstOrDefault(fighter => fighter.health <= 0);
	if (down != null)
	{
		Console.WriteLine($"{down.gameObject.name} is down after {frame / 60f:0.00}s");
		return;
	}
}
Console.WriteLine($"Time is up: {string.Join(", ", fighters.Select(fighter => $"{fighter.gameObject.name} {fighter.health}"))} health left");
