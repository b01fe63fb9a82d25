/*
 * Packs one tick of tank controls (move direction, aim direction, fire flag and frame time) into a
 * compact value that can be written to and read back from a bit stream. The vector constructor
 * builds it on the sending side, and the BitReader constructor rebuilds it from the stream. Write
 * must emit fields in exactly the order that constructor reads them. Floor movement is held
 * locally but never serialized, so a decoded input carries zero until SetFloorMovement is called,
 * and the getters turn packed rotations and milliseconds back into vectors and seconds.
 */
using UnityEngine;

namespace Game.TankComponents
{
    public struct CompressedInput : System.IEquatable<CompressedInput>
    {
        /// <summary>
        /// These widths are shared by Write, the BitReader constructor and the decoders, so
        /// changing one changes the wire format on both ends; 9 bits allow 512 distinct rotation
        /// values.
        /// </summary>
        public const int moveRotationBits = 9;
        public const int aimRotationBits = 9;
        public const int deltaTimeBits = 10;

        /// <summary>
        /// Only meaningful while _moveInput is true; otherwise it is kept at 0 so that inputs with
        /// the same controls compare equal.
        /// </summary>
        private uint _moveRotation;
        private bool _moveInput;
        private uint _aimRotation;
        private bool _aimInput;
        private bool _firingInput;
        private int _deltaTime;
        private Vector2 _floorMovement;

        /// <summary>
        /// Equality ignores _deltaTime and _floorMovement, so two ticks with the same controls but
        /// different frame times compare equal.
        /// </summary>
        public static bool operator ==(CompressedInput input0, CompressedInput input1)
        {
            return input0._moveRotation == input1._moveRotation &&
                   input0._moveInput == input1._moveInput &&
                   input0._aimRotation == input1._aimRotation &&
                   input0._aimInput == input1._aimInput &&
                   input0._firingInput == input1._firingInput;
        }

        public static bool operator !=(CompressedInput input0, CompressedInput input1)
        {
            return input0._moveRotation != input1._moveRotation ||
                   input0._moveInput != input1._moveInput ||
                   input0._aimRotation != input1._aimRotation ||
                   input0._aimInput != input1._aimInput ||
                   input0._firingInput != input1._firingInput;
        }

        public CompressedInput(Vector2 moveInput, Vector2 aimInput, Vector2 floorMovement, bool firingInput, float deltaTime)
        {
            // Any non-zero vector counts as input; only its direction is packed, so GetMoveInput
            // returns a normalized vector whatever the original length was.
            _moveInput = moveInput.sqrMagnitude > 0;
            if (_moveInput)
            {
                _moveRotation = BitPacker.GetUIntRotationForVector2(moveInput, moveRotationBits);
            }
            else
            {
                _moveRotation = 0;
            }

            _aimInput = aimInput.sqrMagnitude > 0;
            if (_aimInput)
            {
                _aimRotation = BitPacker.GetUIntRotationForVector2(aimInput, aimRotationBits);
            }
            else
            {
                _aimRotation = 0;
            }

            _firingInput = firingInput;
            // Seconds are rounded to whole milliseconds and capped at 127, e.g. 0.0166 s becomes
            // 17 and 0.2 s becomes 127.
            _deltaTime = Mathf.Min(Mathf.RoundToInt(deltaTime * 1000), 127);
            _floorMovement = floorMovement;
        }

        public CompressedInput(BitReader reader)
        {
            _moveInput = reader.ReadBool();
            if (_moveInput)
            {
                _moveRotation = reader.ReadUInt(moveRotationBits);
            }
            else
            {
                _moveRotation = 0;
            }

            _aimInput = reader.ReadBool();
            if (_aimInput)
            {
                _aimRotation = reader.ReadUInt(aimRotationBits);
            }
            else
            {
                _aimRotation = 0;
            }

            _firingInput = reader.ReadBool();
            _deltaTime = Mathf.Min(reader.ReadInt(deltaTimeBits, false), 127);
            // Floor movement is not part of the stream, so it starts at zero here.
            _floorMovement = new Vector2(0, 0);
        }

        /// <summary>
        /// Each direction costs one flag bit, plus 9 rotation bits only when the flag is set,
        /// followed by the fire bit and 10 delta-time bits: 13 bits for an idle tick and 31 with
        /// both directions held.
        /// </summary>
        public void Write(BitWriter writer)
        {
            writer.Write(_moveInput);
            if (_moveInput)
            {
                writer.Write(_moveRotation, moveRotationBits);
            }

            writer.Write(_aimInput);
            if (_aimInput)
            {
                writer.Write(_aimRotation, aimRotationBits);
            }

            writer.Write(_firingInput);
            writer.Write(_deltaTime, deltaTimeBits, false);
        }

        public Vector2 GetMoveInput()
        {
            if (!_moveInput)
            {
                return Vector2.zero;
            }
            return BitPacker.GetNormalizedVector2ForRotation(_moveRotation, moveRotationBits);
        }

        public Vector2 GetAimInput()
        {
            if (!_aimInput)
            {
                return Vector2.zero;
            }
            return BitPacker.GetNormalizedVector2ForRotation(_aimRotation, aimRotationBits);
        }

        public bool GetFiringInput()
        {
            return _firingInput;
        }

        public float GetDeltaTime()
        {
            return _deltaTime * 0.001f;
        }

        public int GetDeltaTimeMS()
        {
            return _deltaTime;
        }

        /// <summary>
        /// Scales the stored floor movement by the frame time in seconds, e.g. at 17 ms it returns
        /// floorMovement * 0.017.
        /// </summary>
        public Vector2 GetFloorMovement()
        {
            return _floorMovement * _deltaTime * 0.001f;
        }

        public void SetFloorMovement(Vector2 floorMovement)
        {
            _floorMovement = floorMovement;
        }

        public bool Equals(CompressedInput input)
        {
            return input == this;
        }

        public override bool Equals(object obj)
        {
            return this == ((CompressedInput)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Layout: move rotation in bits 0 to 8, aim rotation in bits 9 to 17, the aim flag
                // in bit 18 and the fire flag in bit 19. Every hashed field is also compared by
                // ==, so equal inputs always hash equal.
                int result = 0;
                result |= (int)_moveRotation;
                result |= (int)_aimRotation << moveRotationBits;
                if (_aimInput)
                {
                    result |= 1 << (moveRotationBits + aimRotationBits);
                }
                if (_firingInput)
                {
                    result |= 1 << (1 + moveRotationBits + aimRotationBits);
                }
                return result;
            }
        }
    }
}
