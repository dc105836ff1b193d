// Stands in for MonoGame's effect compiler (mgfxc), which needs Wine and so cannot run here.
// It compiles a DX9-style .fx with glslangValidator and spirv-cross and writes the .xnb that
// ContentManager.Load<Effect> reads (MGFX version 10, OpenGL profile). It handles what the
// project's own effects use, not HLSL in general.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EffectCompiler
{
    /// <summary>
    /// EffectCompiler input.fx output.xnb: every declared global becomes an effect parameter,
    /// every technique and pass is kept in file order, and each shader a pass names is compiled
    /// once.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: EffectCompiler input.fx output.xnb");
                return 2;
            }
            string work = Path.Combine(Path.GetTempPath(), "EffectCompiler-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            try
            {
                EffectSource source = EffectSource.Parse(File.ReadAllText(args[0]));
                byte[] effect = Compile(source, new ShaderBuilder(source, work));
                string directory = Path.GetDirectoryName(Path.GetFullPath(args[1]));
                Directory.CreateDirectory(directory);
                File.WriteAllBytes(args[1], WrapXnb(effect));
                return 0;
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(args[0] + ": error: " + e.Message.Replace(Path.Combine(work, "effect.hlsl"), args[0]));
                return 1;
            }
            finally
            {
                Directory.Delete(work, true);
            }
        }

        private static byte[] Compile(EffectSource source, ShaderBuilder builder)
        {
            List<Shader> shaders = new List<Shader>();
            List<ConstantBuffer> constantBuffers = new List<ConstantBuffer>();
            Dictionary<string, int> shaderIndices = new Dictionary<string, int>();
            Func<string, bool, int> shaderIndex = (entry, vertex) =>
            {
                if (entry == null)
                {
                    return -1;
                }
                string key = (vertex ? "vs:" : "ps:") + entry;
                int index;
                if (!shaderIndices.TryGetValue(key, out index))
                {
                    index = shaders.Count;
                    shaders.Add(builder.Build(entry, vertex, constantBuffers));
                    shaderIndices[key] = index;
                }
                return index;
            };
            List<int[]> passShaders = new List<int[]>();
            foreach (Technique technique in source.Techniques)
            {
                foreach (Pass pass in technique.Passes)
                {
                    passShaders.Add(new[] { shaderIndex(pass.VertexShader, true), shaderIndex(pass.PixelShader, false) });
                }
            }
            if (source.Techniques.Count == 0)
            {
                throw new FormatException("the file has no technique");
            }

            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);
            writer.Write(constantBuffers.Count);
            foreach (ConstantBuffer buffer in constantBuffers)
            {
                writer.Write(buffer.Name);
                writer.Write((short)buffer.Size);
                writer.Write(buffer.Parameters.Count);
                for (int i = 0; i < buffer.Parameters.Count; i++)
                {
                    writer.Write(buffer.Parameters[i]);
                    writer.Write((ushort)buffer.Offsets[i]);
                }
            }

            writer.Write(shaders.Count);
            foreach (Shader shader in shaders)
            {
                WriteShader(writer, shader);
            }

            writer.Write(source.Parameters.Count);
            foreach (Parameter parameter in source.Parameters)
            {
                WriteParameter(writer, parameter, parameter.Name, parameter.Elements, 0);
            }

            writer.Write(source.Techniques.Count);
            int passIndex = 0;
            foreach (Technique technique in source.Techniques)
            {
                writer.Write(technique.Name);
                // Annotation counts for techniques, passes and parameters are always written as 0
                // here, so annotations in the .fx never reach the loaded Effect, unlike mgfxc,
                // which writes them.
                writer.Write(0);
                writer.Write(technique.Passes.Count);
                foreach (Pass pass in technique.Passes)
                {
                    writer.Write(pass.Name);
                    writer.Write(0);
                    writer.Write(passShaders[passIndex][0]);
                    writer.Write(passShaders[passIndex][1]);
                    passIndex++;
                    // No blend, depth-stencil or rasterizer state.
                    writer.Write(false);
                    writer.Write(false);
                    writer.Write(false);
                }
            }
            writer.Write(Encoding.ASCII.GetBytes("MGFX"));
            writer.Flush();

            byte[] bodyBytes = body.ToArray();
            MemoryStream effect = new MemoryStream();
            BinaryWriter header = new BinaryWriter(effect);
            header.Write(Encoding.ASCII.GetBytes("MGFX"));
            header.Write((byte)10);
            header.Write((byte)0);
            // Effects with equal keys share one cached effect, so the key hashes the whole body.
            header.Write(Hash(bodyBytes));
            header.Write(bodyBytes);
            header.Flush();
            return effect.ToArray();
        }

        private static void WriteShader(BinaryWriter writer, Shader shader)
        {
            writer.Write(shader.IsVertexShader);
            byte[] glsl = Encoding.ASCII.GetBytes(shader.Glsl);
            writer.Write(glsl.Length);
            writer.Write(glsl);

            writer.Write((byte)shader.Samplers.Count);
            foreach (ShaderSampler sampler in shader.Samplers)
            {
                SamplerDecl declaration = sampler.Declaration;
                // Every sampler is written with type 0, the 2D sampler type, unlike mgfxc, which
                // writes the declared type, such as cube or volume.
                writer.Write((byte)0);
                writer.Write((byte)sampler.Slot);
                writer.Write((byte)sampler.Slot);
                writer.Write(declaration.HasState);
                if (declaration.HasState)
                {
                    writer.Write(declaration.AddressU);
                    writer.Write(declaration.AddressV);
                    writer.Write(declaration.AddressW);
                    // Border colour, max anisotropy (4), max mip level (0) and mip LOD bias (0)
                    // are fixed here, unlike mgfxc, which writes the values from the sampler
                    // block.
                    writer.Write(new byte[4]);
                    writer.Write(declaration.Filter);
                    writer.Write(4);
                    writer.Write(0);
                    writer.Write(0.0f);
                }
                writer.Write(declaration.Name);
                writer.Write((byte)sampler.Parameter);
            }

            writer.Write((byte)shader.ConstantBuffers.Count);
            foreach (int buffer in shader.ConstantBuffers)
            {
                writer.Write((byte)buffer);
            }

            writer.Write((byte)shader.Attributes.Count);
            foreach (VertexAttribute attribute in shader.Attributes)
            {
                writer.Write(attribute.Name);
                writer.Write(attribute.Usage);
                writer.Write(attribute.Index);
                writer.Write((short)0);
            }
        }

        /// <summary>
        /// An array is written with its elements, each one carrying its slice of the data.
        /// </summary>
        private static void WriteParameter(BinaryWriter writer, Parameter parameter, string name, int elements, int element)
        {
            writer.Write(parameter.Class);
            writer.Write(parameter.Type);
            writer.Write(name);
            writer.Write(parameter.Semantic);
            writer.Write(0);
            writer.Write(parameter.Rows);
            writer.Write(parameter.Columns);
            writer.Write(elements);
            for (int i = 0; i < elements; i++)
            {
                WriteParameter(writer, parameter, "", 0, i);
            }
            // The struct member count is always 0, so struct-typed parameters get no members here,
            // unlike mgfxc.
            writer.Write(0);
            if (elements == 0 && parameter.Data != null)
            {
                int size = parameter.Rows * parameter.Columns;
                for (int i = 0; i < size; i++)
                {
                    writer.Write(parameter.Data[element * size + i]);
                }
            }
        }

        /// <summary>
        /// XNB version 5 for DesktopGL, uncompressed, holding one object read by EffectReader.
        /// </summary>
        private static byte[] WrapXnb(byte[] effect)
        {
            MemoryStream content = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(content);
            writer.Write7BitEncodedInt(1);
            writer.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
            writer.Write(0);
            writer.Write7BitEncodedInt(0);
            writer.Write7BitEncodedInt(1);
            writer.Write(effect.Length);
            writer.Write(effect);
            writer.Flush();

            MemoryStream file = new MemoryStream();
            BinaryWriter xnb = new BinaryWriter(file);
            xnb.Write(Encoding.ASCII.GetBytes("XNBd"));
            xnb.Write((byte)5);
            xnb.Write((byte)0);
            xnb.Write((int)(10 + content.Length));
            xnb.Write(content.ToArray());
            xnb.Flush();
            return file.ToArray();
        }

        /// <summary>
        /// FNV-1a, so the same file always gets the same key.
        /// </summary>
        private static int Hash(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }
}
