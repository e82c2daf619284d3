/*
 * Base behaviour for stage sprites that keeps a child projector's size in step with the object's
 * scale and can set a water line on the sprite material. The static flag animationCountOnce is set
 * again every LateUpdate so that subclasses such as PRStar advance their shared animation counter
 * only once per frame.
 */
using UnityEngine;

public class PRSprite : MonoBehaviour
{
	protected SpriteRenderer renderer;
	protected Material material;
	protected Projector projector;
	
	public int WaterLine;
	protected Vector3 positionInStage = new Vector3();
	protected float defaultProjectorSize = 1;
	
	/// <summary>
	/// Fraction of the sprite height covered by water, chosen by WaterLine (0 to 6).
	/// </summary>
	protected float[] WATER_LINE = new float[] {
		0,
		0.3f,
		0.4f,
		0.5f,
		0.6f,
		0.8f,
		1.0f,
	};

	protected static bool animationCountOnce = true;
	
	protected void Awake()
	{
		renderer = GetComponentInChildren<SpriteRenderer>();
		material = renderer.material;
		projector = GetComponentInChildren<Projector>();
		if (projector != null) {
			defaultProjectorSize = projector.orthographicSize;
		}
	}
	
	// Update is called once per frame
	void LateUpdate () {
		UpdateProjectorSize();
		animationCountOnce = true;
	}
	
	protected void UpdateWaterLine()
	{
		// Changes the sprite's pixel rows into texture V; with rows 64–128 of a 256-high texture
		// and WaterLine 3, min is 0.25, max is 0.5 and line is 0.375.
		float min = renderer.sprite.rect.yMin / renderer.sprite.texture.height;
		float max = renderer.sprite.rect.yMax / renderer.sprite.texture.height;
		float line = min + (max - min) * WATER_LINE[WaterLine];
		material.SetFloat("_OverrideLine", line);
	}
	
	protected void UpdateProjectorSize()
	{
		if (projector != null) {
			projector.orthographicSize = defaultProjectorSize * transform.lossyScale.z;
		}
	}
	
	public Vector3 PositionInStage {
		get {
			return this.positionInStage;
		}
		set {
			this.positionInStage = value;
		}
	}
}
