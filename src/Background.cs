/*
 * Holds a texture plus a position, zoom and rotation, and turns them into a matrix measured in
 * fractions of the texture's size. Update sets the position from the target's position times
 * ScrollSpeed, and the zoom from a base zoom plus the camera's zoom. GetScrollMatrix then reads
 * that state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    class Background
    {
        float _initialZoom = 0.4f;
        float _zoom = 0.4f;
        Vector2 _position = Vector2.Zero;
        float _rotation = 0;
        Texture2D _texture;
        float _scrollSpeed = 1;

        public Texture2D Texture
        {
            get { return _texture; }
        }

        public float Zoom
        {
            get { return _zoom; }
            set { _zoom = value; }
        }
        public float ScrollSpeed
        {
            get { return _scrollSpeed; }
            set { _scrollSpeed = value; }
        }

        Vector2 _origin = new Vector2(0.5f, 0.5f);

        public Background(Texture2D texture, Vector2 origin, float scrollSpeed = 1, float initialZoom = 0.4f)
        {
            _zoom = initialZoom;
            _initialZoom = initialZoom;
            _rotation = 0;
            _position = Vector2.Zero;
            _texture = texture;
            _scrollSpeed = scrollSpeed;
            _origin = origin;
        }

        public void Move(Vector2 amount)
        {
            _position += amount;
        }

        /// <summary>
        /// Every translation is divided by the texture size, so a 1024-pixel-wide texture with
        /// _position.X of 512 shifts by 0.5. The 1/Zoom scale and the rotation sit between moving
        /// _origin to the origin and back, so they pivot about it; Zoom 0.4 gives a scale of 2.5.
        /// </summary>
        public Matrix GetScrollMatrix()
        {
            Vector2 TextureSize = new Vector2(_texture.Width, _texture.Height);

            Matrix _scroll =
            Matrix.CreateTranslation(new Vector3(-_origin / TextureSize, 0)) *
            Matrix.CreateScale(1/Zoom) *
            Matrix.CreateRotationZ(_rotation) *
            Matrix.CreateTranslation(new Vector3(_origin / TextureSize, 0)) *
            Matrix.CreateTranslation(new Vector3(_position / TextureSize, 0));

            return _scroll;
        }

        /// <summary>
        /// Replaces _position outright, so an offset added by Move lasts only until the next
        /// Update. With initial zoom 0.4 and camera zoom 0.5, Zoom becomes 0.9.
        /// </summary>
        public void Update(Vehicle target, Camera2D camera)
        {
            _position = new Vector2(target.Position.X * _scrollSpeed, target.Position.Y * _scrollSpeed);
            _zoom = _initialZoom + camera.Zoom;
        }

    }
}
