/*
 * Names the shader techniques the viewer picks between when drawing.
 */
namespace Galaxy.Viewer
{
	internal enum Enum_ShaderTechnique
	{
		Effect_Alpha,
		Effect_HoverMap,
		Effect_SelTriangle,
	}
}
