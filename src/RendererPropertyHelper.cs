/*
 * Sets shader properties on mesh renderers through a MaterialPropertyBlock instead of editing
 * materials. A container holds named float, vector, color and texture values, each of which caches
 * a shader property ID and writes itself into a block. A RendererTarget is a container that also
 * finds its renderers and hands them the filled block. The component's Apply refills one shared
 * block per target, writing the root container's values first when enabled and then the target's
 * own. It runs on enable when applyOnEnable is set, and also in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class RendererPropertyHelper : MonoBehaviour
{
	[System.Serializable]
	public class RendererPropertyContainer
	{
		/// <summary>
		/// Guards Initialize so that property IDs and renderer lists are resolved only once.
		/// </summary>
		protected bool initialized;

		public List<RendererPropertyFloat> floats = new List<RendererPropertyFloat>();
		public List<RendererPropertyVector> vectors = new List<RendererPropertyVector>();
		public List<RendererPropertyColor> colors = new List<RendererPropertyColor>();
		public List<RendererPropertyTexture> textures = new List<RendererPropertyTexture>();

		public virtual void Initialize()
		{
			if (initialized) return;
			initialized = true;

			for (int i=0; i<floats.Count; i++)
				floats[i].Initialize();

			for (int i=0; i<vectors.Count; i++)
				vectors[i].Initialize();

			for (int i=0; i<colors.Count; i++)
				colors[i].Initialize();

			for (int i=0; i<textures.Count; i++)
				textures[i].Initialize();
		}

		public virtual void Apply(MaterialPropertyBlock mpb)
		{
			// Calls the virtual Initialize, so a RendererTarget applied before initialization also
			// gathers its renderers here.
			if (!initialized) Initialize();
			if (mpb == null) return;

			for (int i=0; i<floats.Count; i++)
				floats[i].Apply(mpb);

			for (int i=0; i<vectors.Count; i++)
				vectors[i].Apply(mpb);

			for (int i=0; i<colors.Count; i++)
				colors[i].Apply(mpb);

			for (int i=0; i<textures.Count; i++)
				textures[i].Apply(mpb);
		}

		public RendererPropertyFloat GetFloat(string key)
		{
			// Empty or null keys never match, so the Set methods always append a new entry for
			// them.
			if (string.IsNullOrEmpty(key)) return null;

			foreach (RendererPropertyFloat entry in floats)
			{
				// Returns the first entry with this name. Apply still writes any later duplicates,
				// and the last one written holds in the block.
				if (entry.propertyName == key) return entry;
			}

			return null;
		}

		public RendererPropertyVector GetVector(string key)
		{
			if (string.IsNullOrEmpty(key)) return null;

			foreach (RendererPropertyVector entry in vectors)
			{
				if (entry.propertyName == key) return entry;
			}

			return null;
		}

		public RendererPropertyColor GetColor(string key)
		{
			if (string.IsNullOrEmpty(key)) return null;

			foreach (RendererPropertyColor entry in colors)
			{
				if (entry.propertyName == key) return entry;
			}

			return null;
		}

		public RendererPropertyTexture GetTexture(string key)
		{
			if (string.IsNullOrEmpty(key)) return null;

			foreach (RendererPropertyTexture entry in textures)
			{
				if (entry.propertyName == key) return entry;
			}

			return null;
		}

		public void SetFloat(string key, float value, MaterialPropertyBlock mpb = null)
		{
			RendererPropertyFloat target = GetFloat(key);
			if (target == null)
			{
				// The new entry gets its ID at once because the container's Initialize may already
				// have run and would skip it.
				target = new RendererPropertyFloat { propertyName = key };
				target.Initialize();
				floats.Add(target);
			}

			target.value = value;

			// Applies the whole container, not only this value. On a RendererTarget this also
			// pushes the block to its renderers.
			if (mpb != null) Apply(mpb);
		}

		public void SetVector(string key, Vector4 value, MaterialPropertyBlock mpb = null)
		{
			RendererPropertyVector target = GetVector(key);
			if (target == null && target == null)
			{
				target = new RendererPropertyVector { propertyName = key };
				target.Initialize();
				vectors.Add(target);
			}

			target.value = value;

			if (mpb != null) Apply(mpb);
		}

		public void SetColor(string key, Color value, MaterialPropertyBlock mpb = null)
		{
			RendererPropertyColor target = GetColor(key);
			if (target == null)
			{
				target = new RendererPropertyColor { propertyName = key };
				target.Initialize();
				colors.Add(target);
			}

			target.value = value;

			if (mpb != null) Apply(mpb);
		}

		public void SetTexture(string key, Texture value, MaterialPropertyBlock mpb = null)
		{
			RendererPropertyTexture target = GetTexture(key);
			if (target == null)
			{
				target = new RendererPropertyTexture { propertyName = key };
				target.Initialize();
				textures.Add(target);
			}

			target.value = value;

			if (mpb != null) Apply(mpb);
		}
	}

	[System.Serializable]
	public class RendererTarget : RendererPropertyContainer
	{
		public bool renderersFromChildren;
		public GameObject target;
		[Space(4)][System.NonSerialized] public MeshRenderer[] renderers;

		public override void Initialize()
		{
			// Checked before base.Initialize sets the flag, so renderers are searched only once.
			if (initialized) return;

			base.Initialize();

			renderers = null;

			if (target == null) return;

			if (renderersFromChildren)
			{
				// The search includes inactive children.
				renderers = target.GetComponentsInChildren<MeshRenderer>(true);
				return;
			}

			MeshRenderer targetRenderer = target.GetComponent<MeshRenderer>();
			// A target without a MeshRenderer gets an empty array, so Apply reaches no renderer.
			renderers = targetRenderer != null ? new MeshRenderer[] { targetRenderer } : new MeshRenderer[0];
		}

		public override void Apply(MaterialPropertyBlock mpb)
		{
			// Returns before base.Apply, so a null block also skips initialization.
			if (mpb == null) return;
			base.Apply(mpb);
			if (renderers == null) return;

			for (int i=0; i<renderers.Length; i++)
			{
				MeshRenderer renderer = renderers[i];
				if (renderer != null)
					renderer.SetPropertyBlock(mpb);
			}
		}
	}

	[System.Serializable]
	public class RendererProperty
	{
		public string propertyName;
		protected int propertyID;

		public void Initialize()
		{
			UpdatePropertyID();
		}

		protected void UpdatePropertyID()
		{
			// The ID is cached, so renaming propertyName later has no effect until Initialize runs
			// again.
			propertyID = Shader.PropertyToID(propertyName);
		}
	}

	[System.Serializable]
	public class RendererPropertyFloat : RendererProperty
	{
		public float value;

		public void Apply(MaterialPropertyBlock mpb)
		{
			if (mpb == null) return;

			mpb.SetFloat(propertyID, value);
		}
	}

	[System.Serializable]
	public class RendererPropertyVector : RendererProperty
	{
		public Vector4 value;

		public void Apply(MaterialPropertyBlock mpb)
		{
			if (mpb == null) return;

			mpb.SetVector(propertyID, value);
		}
	}

	[System.Serializable]
	public class RendererPropertyColor : RendererProperty
	{
		public Color value;

		public void Apply(MaterialPropertyBlock mpb)
		{
			if (mpb == null) return;

			mpb.SetColor(propertyID, value);
		}
	}

	[System.Serializable]
	public class RendererPropertyTexture : RendererProperty
	{
		public Texture value;

		public void Apply(MaterialPropertyBlock mpb)
		{
			// A null texture is skipped, so the block keeps whatever it holds for that ID. The
			// component's Apply clears the block beforehand.
			if (value == null) return;
			if (mpb == null) return;

			mpb.SetTexture(propertyID, value);
		}
	}

	public bool applyOnEnable = true;

	private MaterialPropertyBlock mpb;

	public bool useFloats = true;
	public bool useVectors = true;
	public bool useColors = true;
	public bool useTextures = true;
	public bool usePropertySuggestions = true;
	public bool useRootContainer = false;
	public RendererPropertyContainer root = new RendererPropertyContainer();
	public List<RendererTarget> targets = new List<RendererTarget>();

	bool initialized;
	void OnEnable()
	{
		if (!initialized) Initialize();
		if (applyOnEnable) Apply();
	}

	void Initialize()
	{
		if (initialized) return;
		initialized = true;

		// This one block is reused for every target.
		mpb = new MaterialPropertyBlock();

		if (root != null) root.Initialize();

		if (targets != null)
		{
			for (int i=0; i<targets.Count; i++) targets[i].Initialize();
		}
	}

	public void Apply()
	{
		if (!initialized) Initialize();
		if (mpb == null) return;

		// With no targets nothing is applied, even when useRootContainer is set.
		for (int i=0; i<targets.Count; i++)
		{
			// Clearing per target keeps one target's values from carrying into the next.
			mpb.Clear();

			// Root values are written first, so a target's own value for the same property
			// replaces them.
			if (useRootContainer) root.Apply(mpb);
			targets[i].Apply(mpb);
		}
	}
}
