/*
 * Defines the vertex layout for the water mesh. Each vertex carries a position, normal, texture
 * coordinate and colour, so a single declaration serves lit, textured and tinted vertices.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace MeIsland.Liquids
{
	/// <summary>
	/// VertexPositionNormalTextureColor structure, which contains position, normal, texture,
	/// and color data.
	/// </summary>
	public struct VertexPositionNormalTextureColor : IVertexType
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public Color Color;

		public VertexPositionNormalTextureColor(Vector3 position, Vector3 normal, Vector2 textureCoordinate, Color color)
		{
			this.Position = position;
			this.Normal = normal;
			this.TextureCoordinate = textureCoordinate;
			this.Color = color;
		}

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get
			{
				return VertexDeclaration;
			}
		}

		/// <summary>
		/// Byte offsets follow the field order: each Vector3 takes 12 bytes, so the texture
		/// coordinate starts at 24 and the packed colour at 32, giving a 36-byte stride. Reordering
		/// the fields would put them out of step with these offsets.
		/// </summary>
		public readonly static VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(3 * 4, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(6 * 4, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(8 * 4, VertexElementFormat.Color, VertexElementUsage.Color, 0)
		);
	}
}
