// Part of the stand-in for MonoGame's effect compiler (mgfxc); see Program.cs. Compiles one shader with
// glslangValidator and spirv-cross.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace EffectCompiler
{
    public class ShaderSampler
    {
        public SamplerDecl Declaration;
        public int Slot;
        public int Parameter;
    }

    public class VertexAttribute
    {
        public string Name;
        public byte Usage;
        public byte Index;
    }

    public class ConstantBuffer
    {
        public string Name;
        public int Size;
        public List<int> Parameters = new List<int>();
        public List<int> Offsets = new List<int>();
    }

    public class Shader
    {
        public bool IsVertexShader;
        public string Glsl;
        public List<ShaderSampler> Samplers = new List<ShaderSampler>();
        public List<int> ConstantBuffers = new List<int>();
        public List<VertexAttribute> Attributes = new List<VertexAttribute>();
    }

    /// <summary>
    /// Compiles one entry point with glslangValidator and spirv-cross into GLSL 1.10 and turns
    /// it into what MonoGame's OpenGL backend expects: the flattened globals become
    /// vs_uniforms_vec4 / ps_uniforms_vec4 (one constant buffer per shader), COLORn/TEXCOORDn
    /// varyings become vec4 vFrontColor / vFrontSecondaryColor / vTexCoordN, a vertex shader gets
    /// posFixup, and its inputs the attribute table.
    /// </summary>
    public class ShaderBuilder
    {
        /// <summary>
        /// VertexElementUsage by semantic name; the number after it is the usage index.
        /// </summary>
        private static readonly string[] Usages =
        {
            "POSITION", "COLOR", "TEXCOORD", "NORMAL", "BINORMAL", "TANGENT", "BLENDINDICES",
            "BLENDWEIGHT", "DEPTH", "FOG", "PSIZE", "SAMPLE", "TESSFACTOR",
        };

        private readonly EffectSource source;
        private readonly string hlslPath;
        private readonly string workDirectory;

        public ShaderBuilder(EffectSource source, string workDirectory)
        {
            this.source = source;
            this.workDirectory = workDirectory;
            hlslPath = Path.Combine(workDirectory, "effect.hlsl");
            File.WriteAllText(hlslPath, source.Hlsl);
        }

        public Shader Build(string entry, bool vertex, List<ConstantBuffer> constantBuffers)
        {
            Function function;
            if (!source.Functions.TryGetValue(entry, out function))
            {
                throw new FormatException("the shader function " + entry + " is not in the file");
            }
            string spv = Path.Combine(workDirectory, entry + (vertex ? ".vert" : ".frag") + ".spv");
            Run("glslangValidator", "-D", "-V", "-S", vertex ? "vert" : "frag", "-e", entry,
                "--hlsl-dx9-compatible", hlslPath, "-o", spv);
            string glsl = Run("spirv-cross", spv, "--version", "110", "--flatten-ubo");
            JsonElement reflection = JsonDocument.Parse(Run("spirv-cross", spv, "--reflect")).RootElement;

            Shader shader = new Shader();
            shader.IsVertexShader = vertex;
            string prefix = vertex ? "vs_" : "ps_";
            glsl = Regex.Replace(glsl, @"\b_Global\b", prefix + "uniforms_vec4");

            Dictionary<string, string> inputs = new Dictionary<string, string>();
            Dictionary<string, string> outputs = new Dictionary<string, string>();
            foreach (Variable parameter in function.Parameters)
            {
                if (parameter.Modifier != "out")
                {
                    AddSemantics(inputs, parameter.Name, parameter.Type, parameter.Semantic);
                }
                if (parameter.Modifier == "out" || parameter.Modifier == "inout")
                {
                    AddSemantics(outputs, parameter.Name, parameter.Type, parameter.Semantic);
                }
            }
            AddSemantics(outputs, "@entryPointOutput", function.ReturnType, function.ReturnSemantic);

            foreach (JsonElement input in Items(reflection, "inputs"))
            {
                string semantic = Semantic(inputs, input);
                if (vertex)
                {
                    int index;
                    VertexAttribute attribute = new VertexAttribute();
                    attribute.Name = GlslName(input);
                    attribute.Usage = (byte)Usage(semantic, out index);
                    attribute.Index = (byte)index;
                    shader.Attributes.Add(attribute);
                }
                else
                {
                    glsl = RenameVarying(glsl, GlslName(input), semantic);
                }
            }
            if (vertex)
            {
                foreach (JsonElement output in Items(reflection, "outputs"))
                {
                    glsl = RenameVarying(glsl, GlslName(output), Semantic(outputs, output));
                }
                glsl = AddPositionFixup(glsl);
            }
            shader.Glsl = glsl;

            ReadSamplers(shader, reflection);
            foreach (JsonElement ubo in Items(reflection, "ubos"))
            {
                ConstantBuffer buffer = new ConstantBuffer();
                buffer.Name = prefix + "uniforms_vec4";
                buffer.Size = (ubo.GetProperty("block_size").GetInt32() + 15) / 16 * 16;
                JsonElement type = reflection.GetProperty("types").GetProperty(ubo.GetProperty("type").GetString());
                foreach (JsonElement member in type.GetProperty("members").EnumerateArray())
                {
                    buffer.Parameters.Add(ParameterIndex(member.GetProperty("name").GetString()));
                    buffer.Offsets.Add(member.GetProperty("offset").GetInt32());
                }
                shader.ConstantBuffers.Add(constantBuffers.Count);
                constantBuffers.Add(buffer);
            }
            return shader;
        }

        /// <summary>
        /// Maps the names glslang gives the entry's inputs or outputs ("input.TexCoord",
        /// "@entryPointOutput.Color", "texCoord") to their semantics.
        /// </summary>
        private void AddSemantics(Dictionary<string, string> map, string name, string type, string semantic)
        {
            List<Variable> members;
            if (source.Structs.TryGetValue(type, out members))
            {
                foreach (Variable member in members)
                {
                    map[name + "." + member.Name] = member.Semantic;
                }
            }
            else if (semantic != null)
            {
                map[name] = semantic;
            }
        }

        private static string Semantic(Dictionary<string, string> map, JsonElement variable)
        {
            string name = variable.GetProperty("name").GetString();
            string semantic;
            if (!map.TryGetValue(name, out semantic) || semantic == null)
            {
                throw new FormatException("no semantic found for " + name);
            }
            return semantic;
        }

        private static string GlslName(JsonElement variable)
        {
            return Regex.Replace(variable.GetProperty("name").GetString(), @"[^A-Za-z0-9_]", "_");
        }

        private static int Usage(string semantic, out int index)
        {
            Match m = Regex.Match(semantic.ToUpperInvariant(), @"^(?:SV_)?([A-Z]+?)(\d*)$");
            int usage = m.Success ? Array.IndexOf(Usages, m.Groups[1].Value) : -1;
            if (usage < 0)
            {
                throw new FormatException("the semantic " + semantic + " is not supported");
            }
            index = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
            return usage;
        }

        /// <summary>
        /// Declares the varying as MonoGame's vec4 and reads the declared components of it
        /// through a #define of the old name.
        /// </summary>
        private static string RenameVarying(string glsl, string name, string semantic)
        {
            int index;
            int usage = Usage(semantic, out index);
            string varying;
            if (usage == 2)
            {
                varying = "vTexCoord" + index;
            }
            else if (usage == 1 && index < 2)
            {
                varying = index == 0 ? "vFrontColor" : "vFrontSecondaryColor";
            }
            else
            {
                throw new FormatException("the semantic " + semantic + " cannot pass between shaders");
            }
            Match m = Regex.Match(glsl, @"^varying\s+(\w+)\s+" + name + @"\s*;", RegexOptions.Multiline);
            if (!m.Success)
            {
                throw new FormatException("the varying " + name + " is not in the GLSL");
            }
            string swizzle = m.Groups[1].Value == "float" ? ".x"
                           : m.Groups[1].Value == "vec2" ? ".xy"
                           : m.Groups[1].Value == "vec3" ? ".xyz" : "";
            return glsl.Substring(0, m.Index) + "varying vec4 " + varying + ";\n#define " + name + " " + varying + swizzle
                 + glsl.Substring(m.Index + m.Length);
        }

        /// <summary>
        /// MonoGame flips and offsets gl_Position through posFixup, and GL's depth runs -w..w.
        /// spirv-cross writes main last, so the fix goes before the text's last brace.
        /// </summary>
        private static string AddPositionFixup(string glsl)
        {
            int main = glsl.IndexOf("void main()");
            int end = glsl.LastIndexOf('}');
            return glsl.Substring(0, main) + "uniform vec4 posFixup;\n\n" + glsl.Substring(main, end - main)
                 + "    gl_Position.y = gl_Position.y * posFixup.y;\n"
                 + "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n"
                 + "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n"
                 + glsl.Substring(end);
        }

        /// <summary>
        /// A sampler keeps its s-register; the others take the lowest free slots in order.
        /// </summary>
        private void ReadSamplers(Shader shader, JsonElement reflection)
        {
            List<int> taken = new List<int>();
            foreach (JsonElement texture in Items(reflection, "textures"))
            {
                string name = texture.GetProperty("name").GetString();
                SamplerDecl declaration = source.Samplers.Find(s => s.Name == name);
                if (declaration == null)
                {
                    throw new FormatException("the sampler " + name + " is not declared");
                }
                ShaderSampler sampler = new ShaderSampler();
                sampler.Declaration = declaration;
                sampler.Slot = declaration.Register;
                sampler.Parameter = ParameterIndex(declaration.Texture ?? declaration.Name);
                shader.Samplers.Add(sampler);
                if (sampler.Slot >= 0)
                {
                    taken.Add(sampler.Slot);
                }
            }
            foreach (ShaderSampler sampler in shader.Samplers)
            {
                if (sampler.Slot < 0)
                {
                    sampler.Slot = 0;
                    while (taken.Contains(sampler.Slot))
                    {
                        sampler.Slot++;
                    }
                    taken.Add(sampler.Slot);
                }
            }
        }

        private int ParameterIndex(string name)
        {
            int index = source.Parameters.FindIndex(p => p.Name == name);
            if (index < 0)
            {
                throw new FormatException(name + " is not a declared parameter");
            }
            return index;
        }

        private static IEnumerable<JsonElement> Items(JsonElement reflection, string name)
        {
            JsonElement items;
            if (reflection.TryGetProperty(name, out items))
            {
                return items.EnumerateArray();
            }
            return new JsonElement[0];
        }

        private string Run(string tool, params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool);
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = workDirectory;
            using (Process process = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new FormatException(tool + " failed:\n" + output + error.Result);
                }
                return output;
            }
        }
    }
}
