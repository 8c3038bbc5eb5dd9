/*
 * Base class for a mod's code. OnLoad records the mod's id, path and positions, then calls
 * OnLoadStart. It then applies every Harmony patch in the subclass's assembly and finishes with
 * OnLoadEnd. metadata must be set before OnLoad, since the id and path are copied from it.
 * Subclasses override the two hooks to run code before and after patching.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking.PlayerConnection;
using PhantomBrigade.Data;
using QFSW.QC;

namespace PhantomBrigade.Mods
{
	public class ModLink
	{
		public static ModLink instance;

		public ModMetadata metadata
		{
			get;
			internal set;
		}

		public int modIndexLoad
		{
			get;
			private set;
		}

		public int modIndexPreload
		{
			get;
			private set;
		}
        
		public string modID
		{
			get;
			private set;
		}
        
		public string modPath
		{
			get;
			private set;
		}

		protected void EnableHarmonyFileLog()
		{
			Harmony.DEBUG = true;
		}

		public virtual void OnLoadStart()
		{

		}

		public virtual void OnLoad(Harmony harmonyInstance)
		{
			this.modID = metadata.id;
			this.modPath = metadata.path;
			// The count of loadedMods at this moment: with two mods already in the list, this mod
			// gets index 2.
			this.modIndexLoad = ModManager.loadedMods.Count;
			this.modIndexPreload = -1;

			// modIndexPreload stays -1 unless an entry's metadata compares equal to this mod's
			// metadata. With no break, the last matching index is kept.
			List<ModMetadataPreloaded> preloadedMods = ModManager.metadataPreloadList;
			if (preloadedMods != null)
			{
				for (int i = 0; i < preloadedMods.Count; i++)
				{
					var entry = preloadedMods[i];
					if (entry != null && entry.metadata == metadata)
					{
						modIndexPreload = i;
					}
				}
			}

			if (Harmony.DEBUG)
			{
				FileLog.Log($"{new string('=', 15)} Start [{System.DateTime.Now:u}] {modID} {new string('=', 15)}");
			}
      
			this.OnLoadStart();

			Assembly asmModCode = this.GetType().Assembly;
			Debug.LogFormat("Mod {0} ({1}) is executing OnLoad | Using HarmonyInstance.PatchAll on assembly ({2})\n  Assembly path: {3}\n  Mod path: {4}", modIndexPreload, modID, asmModCode.FullName, DataPathHelper.GetCleanPath(asmModCode.Location), metadata.path);
			// Uses GetType's assembly, so a subclass gets the patches in its own assembly, not the
			// ones in this base class's assembly.
			harmonyInstance.PatchAll(asmModCode);

			if (Harmony.DEBUG)
			{
				FileLog.Log($"{new string('=', 10)} Finish {modID} {new string('=', 10)}\n");
				// Resetting the flag means a later mod writes to the file log only if it enables
				// logging again.
				Harmony.DEBUG = false;
			}

			this.OnLoadEnd();
		}

		public virtual void OnLoadEnd()
		{
			// A subclass override that skips calling base also skips this setup, the command table
			// rebuild and the log line.
			ModUtilities.Initialize();
			QuantumConsoleProcessor.GenerateCommandTable();
			Debug.LogFormat("Mod {0} ({1}) is initialized", modIndexPreload, modID);
		}
	}
}
