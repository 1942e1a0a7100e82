// Starts the plug-in in the game folder given as the argument and plays a few steps of the game.
using System;
using System.IO;
using UnityEngine;
using Status = CharacterAfflictions.STATUSTYPE;

Game.Load(args.Length > 0 ? args[0] : "game");
var data = Game.Character.data;

data.currentStamina = 0.75f;
data.extraStamina = 0.25f;
Game.SetStatus(Status.Injury, 0.3f);
Game.SetStatus(Status.Hunger, 0.15f);
Game.Frames(3);
Game.Print("A few frames");

data.currentStamina = 0.42f;
Game.SetStatus(Status.Injury, 0.45f);
Game.SetStatus(Status.Hunger, 0f);
Game.SetStatus(Status.Cold, 0.2f);
Game.Bar.ChangeBar();
Game.Frames(1);
Game.Print("Stamina 0.42, injury 0.45, hunger 0, cold 0.2 with ChangeBar");

data.fullyPassedOut = true;
Game.Frames(1);
Game.Print("Passed out");

Debug.Log("RUN STARTED");
Game.Print("RUN STARTED logged");

UnityEngine.Object.Destroy(Game.PluginObject);
Game.Print("Plug-in destroyed");

Console.WriteLine("--- Log file");
Console.WriteLine(File.ReadAllText(Game.LogFile));
