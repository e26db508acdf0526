/*
 * Builds the world-to-screen matrix for a 2D view centred on a position, with rotation, a clamped
 * zoom and a decaying random shake. Shake starts a shake, and Update must then be called each
 * frame to advance it and refresh the offset. GetTransformation adds that offset on screen.
 * WorldWidth, WorldhHeight and WorldSize report how much of the world the viewport covers at the
 * current zoom.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Infinidrill
{
    public class Camera2D
    {
        private const float zoomUpperLimit = .8f;
        private const float zoomLowerLimit = 0.04f;
        private bool shaking;
        private float shakeMagnitude;
        private float shakeDuration;
        private float shakeTimer;
        private Vector3 shakeOffset;
        float _zoom;
        Vector2 _pos;
        float _rotation;
        int _viewportWidth;
        int _viewportHeight;

        /// <summary>
        /// One generator is shared by every camera. NextFloat maps its [0, 1) output to [-1, 1).
        /// </summary>
        static readonly Random random = new Random();

        float NextFloat()
        {
            return (float)random.NextDouble() * 2 - 1;
        }

        public void Shake(float magnitude, float duration)
        {
            shaking = true;
            shakeMagnitude = magnitude;
            shakeDuration = duration;
            shakeTimer = 0;
        }

        public void Update(GameTime gameTime)
        {
            if (shaking)
            {
                shakeTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (shakeTimer >= shakeDuration)
                {
                    shaking = false;
                    shakeTimer = shakeDuration;
                }

                // Magnitude falls off as 1 − progress². Halfway through it is 0.75 of the start
                // value. On the frame the timer reaches the duration, progress is held at 1, so
                // the last offset is zero. A zero duration makes progress 0/0.
                float progress = shakeTimer / shakeDuration;
                float magnitude = shakeMagnitude * (1 - progress * progress);
                // Z is filled too, but GetTransformation reads only X and Y.
                shakeOffset = new Vector3(NextFloat(), NextFloat(), NextFloat());
                shakeOffset = shakeOffset * magnitude;
            }
        }

        public Camera2D(Viewport viewport, float initialZoom)
        {
            // This is assigned directly, so an initial zoom outside 0.04–0.8 is not clamped until
            // Zoom is next set.
            _zoom = initialZoom;
            _rotation = 0.0f;
            _pos = Vector2.Zero;
            _viewportWidth = viewport.Width;
            _viewportHeight = viewport.Height;
        }

        public int ViewportWidth
        {
            get { return _viewportWidth; }
        }

        public int ViewportHeight
        {
            get { return _viewportHeight; }
        }

        public int WorldWidth
        {
            get { return (int)((_viewportWidth) / Zoom); }
        }

        public int WorldhHeight
        {
            get { return (int)((_viewportHeight) / Zoom); }
        }

        public float Zoom
        {
            get { return _zoom; }
            set { _zoom = value; if (_zoom < zoomLowerLimit) _zoom = zoomLowerLimit; if (_zoom > zoomUpperLimit) _zoom = zoomUpperLimit; }
        }

        public Rectangle WorldSize
        {
            get
            {
                // A 1280×720 viewport at zoom 0.5 gives 2560×1440; centred on (1000, 500), the
                // rectangle starts at (-280, -220). Rotation is not taken into account.
                int width = (int)(_viewportWidth / _zoom);
                int height = (int)(_viewportHeight / _zoom);

                return new Rectangle((int)(_pos.X - width / 2), (int)(_pos.Y - height / 2), width, height);
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            set { _rotation = value; }
        }

        public void Move(Vector2 amount)
        {
            _pos += amount;
        }

        public Vector2 Pos
        {
            get { return _pos; }
            set { _pos = value; }
        }

        public Matrix GetTransformation()
        {
            // Applied left to right: it moves Pos to the origin, rotates, scales, then moves the
            // origin to the viewport centre, so Pos lands mid-screen. The shake is added after
            // scaling, so it is in screen pixels at any zoom.
            Matrix _transform =
                Matrix.CreateTranslation(new Vector3(-_pos.X, -_pos.Y, 0)) *
                Matrix.CreateRotationZ(Rotation) *
                Matrix.CreateScale(new Vector3(Zoom, Zoom, 1)) *
                Matrix.CreateTranslation(new Vector3(_viewportWidth * 0.5f + shakeOffset.X, _viewportHeight * 0.5f + shakeOffset.Y, 0));
            return _transform;
        }
    }
}
