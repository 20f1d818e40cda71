/*
 * Builds the view matrix for a camera that either trails a ship from a fixed offset, moves out
 * from the ship at mission start, or looks from a fixed menu position turned by a quaternion. Each
 * Update method recomputes pos, up and viewMatrix from scratch, except UpdateBeginMission, which
 * adds to zoomPos on every call. Two static helpers turn yaw, pitch and roll about given axes into
 * a quaternion and apply it to a look-at view.
 */
using System;

namespace ArcLancer
{
    using Microsoft.Xna.Framework;

    public class Camera
    {
        public Vector3 pos;
        public Vector3 staticPos;
        public Vector3 zoomPos;
        public Quaternion orientation;
        public Quaternion rotation;

        public Vector3 up;
        public Vector3 staticUp;
        public Matrix viewMatrix;

        public Vector3 ahead;

        public Camera()
        {
            staticPos = new Vector3(0, 500, 200);
            zoomPos = new Vector3(0, 0, 0);

            staticUp = Vector3.Up;

            rotation = Quaternion.Identity;
        }

        public void Update(Ship player)
        {
            Microsoft.Xna.Framework.Input.Keyboard.GetState();

            staticPos = new Vector3(0, 500, 200);

            // The camera keeps the offset (0, 500, 200) from the ship and always looks at the
            // ship's position.
            pos = staticPos + player.pos;

            up = staticUp;

            viewMatrix = Matrix.CreateLookAt(pos, player.pos, up);
        }

        public void UpdateBeginMission(Ship player)
        {
            up = staticUp;

            // Each call adds 0.35% of staticPos, so after n calls zoomPos is n * 0.0035 *
            // staticPos; it first passes the full Update offset after 286 calls.
            zoomPos += staticPos * .0035f;

            pos = zoomPos + player.pos;

            viewMatrix = Matrix.CreateLookAt(pos, player.pos, up);
        }

        public void UpdateForMenu()
        {
            pos = staticPos;
            up = Vector3.Transform(staticUp, Matrix.CreateFromQuaternion(rotation));
            // The rotation turns the point about the world origin, not about pos; with identity
            // rotation the camera looks 10 units along -Z from staticPos.
            ahead = Vector3.Transform(staticPos + new Vector3(0, 0, -10), Matrix.CreateFromQuaternion(rotation));
            viewMatrix = Matrix.CreateLookAt(pos, ahead, up);
        }

        public static Quaternion CreateFromYawPitchRoll(Vector3 up, float yaw, Vector3 right, float pitch, Vector3 forward, float roll)
        {
            Quaternion qYaw = Quaternion.CreateFromAxisAngle(up, yaw);
            qYaw.Normalize();

            Quaternion qPitch = Quaternion.CreateFromAxisAngle(right, pitch);
            qPitch.Normalize();

            Quaternion qRoll = Quaternion.CreateFromAxisAngle(forward, roll);
            qRoll.Normalize();

            // In XNA a product q1 * q2 applies q2 first, so roll is applied first, then pitch,
            // then yaw.
            Quaternion result = (qYaw * qPitch) * qRoll;
            result.Normalize();

            return result;
        }

        /// <summary>
        /// The target and up passed by ref are overwritten with the rotated ones. The view
        /// direction must not be parallel to up, or right has zero length and cannot be normalized.
        /// </summary>
        public static Matrix GetViewMatrix(ref Vector3 position, ref Vector3 target, ref Vector3 up, float yaw, float pitch, float roll)
        {
            var viewVector = target - position;
            var right = Vector3.Cross(viewVector, up);
            var q = CreateFromYawPitchRoll(Vector3.Normalize(up), yaw, Vector3.Normalize(right), pitch, Vector3.Normalize(viewVector), roll);
            target = position + Vector3.Transform(viewVector, q);
            up = Vector3.Transform(up, q);
            return Matrix.CreateLookAt(position, target, up);
        }
    }
}
