/*
 * Maps one named atlas sprite onto a mesh renderer: Rebuid finds the sprite's pixel rectangle,
 * turns it into a UV scale and offset inside the atlas texture, and hands them to the shader
 * through a per-renderer property block. It then sizes the transform to the sprite's pixel size.
 */
using UnityEngine;

public class AtlasedDecalExperiment : MonoBehaviour
{
    public UIAtlas atlas;
    public MeshRenderer mr;
    
    // section - Optimisation stuff
    private MaterialPropertyBlock mpb;
    // endsection

    public string spriteName;
    public float texelSize;

    public void Rebuid()
    {
        if (mr == null || atlas == null || atlas.texture == null)
        {
            Debug.LogWarning("Renderer, atlas or atlas texture not found");
            return;
        }

        Texture atlasTexture = atlas.texture;

        UISpriteData sprite = atlas.GetSprite(spriteName);
        if (sprite == null)
        {
            Debug.LogWarning("Sprite name " + spriteName + " not found in atlas " + atlas.name);
            return;
        }

        // Scale is the sprite's share of the atlas size, e.g. a 64 pixel wide sprite in a 1024
        // wide atlas gives 0.0625.
        float scaleU = sprite.width / (float)atlasTexture.width;
        float scaleV = sprite.height / (float)atlasTexture.height;
        float offsetU = sprite.x / (float)atlasTexture.width;
        // The sprite's y counts from the top edge, so V is flipped: a 64 high sprite at y 0 in a
        // 1024 high atlas gives (1024-0-64)/1024 = 0.9375.
        float offsetV = (atlasTexture.height - sprite.y - sprite.height) / (float)atlasTexture.height;

        Vector4 sizeVector = new Vector4(scaleU, scaleV, offsetU, offsetV);

        Debug.Log(
            "Size in atlas: " + sprite.width + " x " + sprite.height +
            " | Position in atlas: " + sprite.x + " x " + sprite.y +
            " | UV scale: " + scaleU + " x " + scaleV +
            " | UV offset: " + offsetU + " x " + offsetV + 
            " | Final vector: " + sizeVector
        );

        // The property block is created once and reused on later rebuilds.
        if (mpb == null)
        {
            mpb = new MaterialPropertyBlock();
        }

        mpb.SetVector("_UV", sizeVector);
        mr.SetPropertyBlock(mpb);

        // texelSize turns pixels into local units, e.g. a 64 x 32 sprite at 0.01 scales to 0.64 x
        // 0.32.
        mr.transform.localScale = new Vector3(sprite.width * texelSize, sprite.height * texelSize, 1);
    }
}
