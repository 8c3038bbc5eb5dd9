/*
 * Attaches two command buffers to cam, both run after forward transparent rendering. The first
 * copies the current frame into a low-resolution HDR temporary texture and publishes it globally
 * as _AtmosphereGrabTexture. The second blits renderTexture through blitMaterial onto the active
 * target. Both buffers are built lazily on the first SetIsNeededThisFrame or Update call, and each
 * of those calls also re-enables the component.
 */
using UnityEngine;
using UnityEngine.Rendering;

// Blit atmosphere on top of scene render.
public class AtmosphereComposite : MonoBehaviour
{
	[System.NonSerialized]
	public int lastRenderedFrame = -1;

	public Vector2Int renderTextureResolution = new Vector2Int(320,180);
	public RenderTexture renderTexture;
	public Material blitMaterial;
	public Camera cam;

	CommandBuffer captureBuffer;
	CommandBuffer renderBuffer;

	void Awake () {
		
	}

	public void SetIsNeededThisFrame () {
		lastRenderedFrame = Time.frameCount;

		// The null check keeps repeated calls from adding duplicate buffers to cam.
		if(captureBuffer == null)
		{
			CreateCommandBuffers();
		}

		this.enabled = true;
	}

	void Update () {
		if (captureBuffer == null) {
			CreateCommandBuffers();
		}

		this.enabled = true;
	}

	void DestroyCommandBuffers () {
		cam.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, captureBuffer);
		captureBuffer = null;
	}

	void CreateCommandBuffers () {
		captureBuffer = new CommandBuffer();
		captureBuffer.name = "Grab screen";

		int rainTextureID = Shader.PropertyToID("_AtmosphereGrabTexture");
		// Size is read once from renderTextureResolution, so editing it afterwards has no effect
		// on existing buffers.
		captureBuffer.GetTemporaryRT(rainTextureID, renderTextureResolution.x, renderTextureResolution.y, 0, FilterMode.Bilinear, RenderTextureFormat.DefaultHDR);
		captureBuffer.Blit(BuiltinRenderTextureType.CurrentActive, rainTextureID);
		captureBuffer.SetGlobalTexture("_AtmosphereGrabTexture", rainTextureID);

		cam.AddCommandBuffer(CameraEvent.AfterForwardAlpha, captureBuffer);

		renderBuffer = new CommandBuffer();
		renderBuffer.name = "Render rain";
		
		renderBuffer.Blit(renderTexture, BuiltinRenderTextureType.CurrentActive, blitMaterial);
		cam.AddCommandBuffer(CameraEvent.AfterForwardAlpha, renderBuffer);
	}

	void OnRenderImage (RenderTexture source, RenderTexture destination) {
	}
}
