/*
 * Assigns one of the named DepthValues as a material's render queue so objects draw in layered
 * order. The overloads step from a GameObject to its renderer to its material, and each one skips
 * a missing link. Higher values draw later; for example, DEPTH_OVERLAY at 4000 draws after
 * DEPTH_UI at 3020.
 */
using UnityEngine;

public class DepthManager : MonoBehaviour {
	public enum DepthValues {
		DEPTH_BACKGROUND 	= 1000,
		DEPTH_GEOMETRY 		= 2000,
		DEPTH_WATER			= 2001,
		DEPTH_ABOVE_WATER	= 2002,
		DEPTH_TRANSPARENT	= 3000,
		DEPTH_INGAME_UI		= 3010,
		DEPTH_INGAME_UI2	= 3011,
		DEPTH_INGAME_UI3	= 3012,
		DEPTH_UI			= 3020,
		DEPTH_UI2			= 3030,
		DEPTH_UI3			= 3040,
		DEPTH_UI3_5			= 3045,
		DEPTH_UI4			= 3050,
		DEPTH_UI5			= 3060,
		DEPTH_UI6			= 3070,
		DEPTH_UI7			= 3080,
		DEPTH_UI8			= 3085,
		DEPTH_UI9			= 3090,
		DEPTH_UI10			= 3095,
		DEPTH_OVERLAY		= 4000,
		DEPTH_OVERLAY2		= 4010,
		DEPTH_OVERLAY3		= 4015
	}
	
	public static void setup_render_queue( GameObject game_object, DepthValues depth_value ) {
		if( game_object ) {
			setup_render_queue( game_object.renderer, depth_value );
		}
	}
	
	public static void setup_render_queue( Renderer renderer, DepthValues depth_value ) {
		if( renderer ) {
			// Unity's renderer.material returns this renderer's own material instance, so objects
			// sharing the source material keep their queue.
			setup_render_queue( renderer.material, depth_value );
		}
	}
	
	public static void setup_render_queue( Material material, DepthValues depth_value ) {
		if( material ) {
			material.renderQueue = (int)depth_value;
		}
	}
}
