// A stand-in for SlimDX, the Direct3D wrapper that Inductive Rotation draws with. SlimDX is served by no
// package registry here, and a renderer is not rebuilt: this assembly holds only the members the project
// calls. The math (this file) and DataStream are real, in Direct3D's conventions (row vectors, left-handed).
// Direct3D 11 draws nothing: it keeps what the code hands it (buffer data, bound vertex buffers, the draws
// made on each render target, effect variables), so that a test or a run can see it.
using System;

namespace SlimDX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public static Vector2 Zero
        {
            get { return new Vector2(0, 0); }
        }

        public static Vector2 operator +(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X + right.X, left.Y + right.Y);
        }

        public static Vector2 operator -(Vector2 left, Vector2 right)
        {
            return new Vector2(left.X - right.X, left.Y - right.Y);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }

        public static Vector2 operator /(Vector2 value, float scale)
        {
            return new Vector2(value.X / scale, value.Y / scale);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public Vector3(Vector2 value, float z) : this(value.X, value.Y, z)
        {
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
        }
    }

    public struct Color4
    {
        public float Alpha;
        public float Red;
        public float Green;
        public float Blue;

        public static implicit operator Color4(System.Drawing.Color color)
        {
            return new Color4 { Alpha = color.A / 255f, Red = color.R / 255f, Green = color.G / 255f, Blue = color.B / 255f };
        }
    }

    /// <summary>
    /// A 4x4 matrix for row vectors: a point p is transformed as p * M.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        public float this[int row, int column]
        {
            get
            {
                // The flat index row * 4 + column throws only outside 0..15, so row 0, column 5
                // reads M22 here, while SlimDX rejects any row or column outside 0..3.
                switch (row * 4 + column)
                {
                    case 0: return this.M11; case 1: return this.M12; case 2: return this.M13; case 3: return this.M14;
                    case 4: return this.M21; case 5: return this.M22; case 6: return this.M23; case 7: return this.M24;
                    case 8: return this.M31; case 9: return this.M32; case 10: return this.M33; case 11: return this.M34;
                    case 12: return this.M41; case 13: return this.M42; case 14: return this.M43; case 15: return this.M44;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
            set
            {
                switch (row * 4 + column)
                {
                    case 0: this.M11 = value; break; case 1: this.M12 = value; break; case 2: this.M13 = value; break; case 3: this.M14 = value; break;
                    case 4: this.M21 = value; break; case 5: this.M22 = value; break; case 6: this.M23 = value; break; case 7: this.M24 = value; break;
                    case 8: this.M31 = value; break; case 9: this.M32 = value; break; case 10: this.M33 = value; break; case 11: this.M34 = value; break;
                    case 12: this.M41 = value; break; case 13: this.M42 = value; break; case 14: this.M43 = value; break; case 15: this.M44 = value; break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        public static Matrix Translation(Vector3 amount)
        {
            Matrix result = Identity;
            result.M41 = amount.X;
            result.M42 = amount.Y;
            result.M43 = amount.Z;
            return result;
        }

        public static Matrix Scaling(Vector3 scale)
        {
            return new Matrix { M11 = scale.X, M22 = scale.Y, M33 = scale.Z, M44 = 1 };
        }

        /// <summary>
        /// Left-handed orthographic projection of a view volume width by height, centred on the origin.
        /// </summary>
        public static Matrix OrthoLH(float width, float height, float znear, float zfar)
        {
            Matrix result = Identity;
            result.M11 = 2 / width;
            result.M22 = 2 / height;
            result.M33 = 1 / (zfar - znear);
            result.M43 = znear / (znear - zfar);
            return result;
        }

        public static Matrix operator *(Matrix left, Matrix right)
        {
            Matrix result = new Matrix();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    float sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += left[row, k] * right[k, column];
                    }
                    result[row, column] = sum;
                }
            }
            return result;
        }

        /// <summary>
        /// The inverse, by Gauss-Jordan elimination with partial pivoting.
        /// </summary>
        public static Matrix Invert(Matrix matrix)
        {
            double[,] a = new double[4, 8];
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    a[row, column] = matrix[row, column];
                }
                a[row, row + 4] = 1;
            }
            for (int column = 0; column < 4; column++)
            {
                int pivot = column;
                for (int row = column + 1; row < 4; row++)
                {
                    if (Math.Abs(a[row, column]) > Math.Abs(a[pivot, column]))
                    {
                        pivot = row;
                    }
                }
                for (int k = 0; k < 8; k++)
                {
                    double swap = a[column, k];
                    a[column, k] = a[pivot, k];
                    a[pivot, k] = swap;
                }
                double divisor = a[column, column];
                for (int k = 0; k < 8; k++)
                {
                    a[column, k] /= divisor;
                }
                for (int row = 0; row < 4; row++)
                {
                    if (row == column)
                    {
                        continue;
                    }
                    double factor = a[row, column];
                    for (int k = 0; k < 8; k++)
                    {
                        a[row, k] -= factor * a[column, k];
                    }
                }
            }
            Matrix result = new Matrix();
            for (int row = 0; row < 4; row++)
            {
                for (int column = 0; column < 4; column++)
                {
                    result[row, column] = (float)a[row, column + 4];
                }
            }
            return result;
        }
    }
}
