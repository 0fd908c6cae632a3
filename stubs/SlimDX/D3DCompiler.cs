// Part of the SlimDX stand-in (see Math.cs): "compiling" reads the shader's source, as nothing runs it here.
using System;
using System.IO;

namespace SlimDX.D3DCompiler
{
    [Flags]
    public enum ShaderFlags { None = 0, OptimizationLevel3 = 1 << 15 }

    [Flags]
    public enum EffectFlags { None = 0 }

    public class ShaderBytecode : IDisposable
    {
        public static ShaderBytecode CompileFromFile(string fileName, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags)
        {
            // Only reads the file, so a missing file throws, but HLSL is never compiled and errors
            // pass, unlike SlimDX.
            File.ReadAllBytes(fileName);
            return new ShaderBytecode();
        }

        public static ShaderBytecode CompileFromFile(string fileName, string entryPoint, string profile, ShaderFlags shaderFlags, EffectFlags effectFlags)
        {
            return CompileFromFile(fileName, profile, shaderFlags, effectFlags);
        }

        public void Dispose()
        {
        }
    }

    public class ShaderSignature : IDisposable
    {
        public ShaderSignature(ShaderBytecode data)
        {
        }

        public void Dispose()
        {
        }
    }
}
