// Part of the stand-in for MonoGame's effect compiler (mgfxc); see Program.cs. Reads the .fx source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace EffectCompiler
{
    /// <summary>
    /// An effect parameter as MonoGame's EffectReader reads it. Class and Type hold the values of
    /// EffectParameterClass and EffectParameterType.
    /// </summary>
    public class Parameter
    {
        public const byte ClassScalar = 0, ClassVector = 1, ClassMatrix = 2, ClassObject = 3;
        public const byte TypeBool = 1, TypeInt32 = 2, TypeSingle = 3, TypeTexture2D = 7;

        public string Name;
        public string Semantic = "";
        public byte Class;
        public byte Type;
        public byte Rows;
        public byte Columns;
        public int Elements;
        /// <summary>
        /// Initial values, Rows * Columns per element (zeros unless the file gives some).
        /// </summary>
        public float[] Data;
    }

    /// <summary>
    /// A sampler declared in the file: the texture parameter it reads (null when it has none and
    /// so gets a parameter of its own name), its s-register if given, and its sampler_state.
    /// </summary>
    public class SamplerDecl
    {
        public string Name;
        public string Texture;
        public int Register = -1;
        public bool HasState;
        public byte AddressU, AddressV, AddressW;
        public byte Filter;
    }

    public class Pass
    {
        public string Name;
        public string VertexShader;
        public string PixelShader;
    }

    public class Technique
    {
        public string Name;
        public List<Pass> Passes = new List<Pass>();
    }

    /// <summary>
    /// A variable with a semantic: a struct member or a function parameter.
    /// </summary>
    public class Variable
    {
        public string Modifier = "";
        public string Type;
        public string Name;
        public string Semantic;
    }

    public class Function
    {
        public string ReturnType;
        public string ReturnSemantic;
        public List<Variable> Parameters = new List<Variable>();
    }

    /// <summary>
    /// One DX9-style effect file taken apart. Hlsl is the file as glslang accepts it: comments,
    /// technique blocks and texture declarations blanked out, each sampler_state declaration left
    /// as a plain sampler2D, and a vertex shader's POSITION output renamed SV_Position. Blanking
    /// keeps every newline, so glslang's line numbers are the file's.
    /// </summary>
    public class EffectSource
    {
        public List<Parameter> Parameters = new List<Parameter>();
        public List<SamplerDecl> Samplers = new List<SamplerDecl>();
        public List<Technique> Techniques = new List<Technique>();
        public Dictionary<string, List<Variable>> Structs = new Dictionary<string, List<Variable>>();
        public Dictionary<string, Function> Functions = new Dictionary<string, Function>();
        public string Hlsl;

        private string scan;
        private char[] output;

        public static EffectSource Parse(string text)
        {
            EffectSource source = new EffectSource();
            source.Read(StripComments(text));
            return source;
        }

        private void Read(string text)
        {
            output = text.ToCharArray();
            // Preprocessor lines are kept for glslang but skipped by the scan.
            scan = Regex.Replace(text, @"^[ \t]*#.*$", m => new string(' ', m.Length), RegexOptions.Multiline);

            int start = 0;
            for (int i = 0; i < scan.Length; i++)
            {
                if (scan[i] == '{')
                {
                    int end = MatchingBrace(i);
                    string head = scan.Substring(start, i - start).Trim();
                    string body = scan.Substring(i + 1, end - i - 1);
                    Match m;
                    if ((m = Regex.Match(head, @"^technique\w*\s+(\w+)$")).Success)
                    {
                        Techniques.Add(ReadTechnique(m.Groups[1].Value, body));
                        Blank(start, end);
                        i = end;
                    }
                    else if ((m = Regex.Match(head, @"^(?:\w+\s+)*sampler\w*\s+(\w+)\s*=\s*sampler_state$")).Success)
                    {
                        int semicolon = scan.IndexOf(';', end);
                        SamplerDecl sampler = ReadSamplerState(m.Groups[1].Value, body);
                        Samplers.Add(sampler);
                        int at = start;
                        while (char.IsWhiteSpace(scan[at]))
                        {
                            at++;
                        }
                        Blank(start, semicolon);
                        Write(at, "sampler2D " + sampler.Name + ";");
                        i = semicolon;
                    }
                    else if ((m = Regex.Match(head, @"^struct\s+(\w+)$")).Success)
                    {
                        Structs[m.Groups[1].Value] = ReadVariables(body, ';');
                        i = end;
                    }
                    else if ((m = Regex.Match(head, @"^(?:\w+\s+)*?(\w+)\s+(\w+)\s*\((.*)\)\s*(?::\s*(\w+))?$", RegexOptions.Singleline)).Success)
                    {
                        Function function = new Function();
                        function.ReturnType = m.Groups[1].Value;
                        function.ReturnSemantic = m.Groups[4].Success ? m.Groups[4].Value : null;
                        function.Parameters = ReadVariables(m.Groups[3].Value, ',');
                        Functions[m.Groups[2].Value] = function;
                        i = end;
                    }
                    else
                    {
                        throw new FormatException("cannot read the block after \"" + head + "\"");
                    }
                    start = i + 1;
                }
                else if (scan[i] == ';')
                {
                    string statement = scan.Substring(start, i - start).Trim();
                    if (statement.Length > 0)
                    {
                        ReadDeclaration(statement, start, i);
                    }
                    start = i + 1;
                }
            }
            RenameVertexPositions();
            Hlsl = new string(output);
        }

        private static string StripComments(string text)
        {
            return Regex.Replace(text, @"//[^\n]*|/\*.*?\*/",
                                 m => Regex.Replace(m.Value, @"[^\n]", " "), RegexOptions.Singleline);
        }

        private int MatchingBrace(int open)
        {
            int depth = 0;
            for (int i = open; i < scan.Length; i++)
            {
                if (scan[i] == '{')
                {
                    depth++;
                }
                else if (scan[i] == '}' && --depth == 0)
                {
                    return i;
                }
            }
            throw new FormatException("a '{' is never closed");
        }

        private void Blank(int from, int to)
        {
            for (int i = from; i <= to; i++)
            {
                if (output[i] != '\n' && output[i] != '\r')
                {
                    output[i] = ' ';
                }
            }
        }

        private void Write(int at, string text)
        {
            text.CopyTo(0, output, at, text.Length);
        }

        /// <summary>
        /// A global declaration: a texture (blanked out), a sampler without sampler_state, or a
        /// uniform. Static ones are no parameters.
        /// </summary>
        private void ReadDeclaration(string statement, int from, int to)
        {
            Match m = Regex.Match(statement,
                @"^((?:\w+\s+)*?)(\w+)\s+(\w+)\s*(?:\[\s*(\w+)\s*\])?\s*(?::\s*register\s*\(\s*s(\d+)\s*\)|:\s*(\w+))?\s*(?:=\s*(.*))?$",
                RegexOptions.Singleline);
            if (!m.Success)
            {
                throw new FormatException("cannot read the declaration \"" + statement + "\"");
            }
            if (Regex.IsMatch(m.Groups[1].Value, @"\bstatic\b"))
            {
                return;
            }
            string type = m.Groups[2].Value;
            string name = m.Groups[3].Value;
            Parameter parameter = new Parameter();
            parameter.Name = name;
            parameter.Semantic = m.Groups[6].Success ? m.Groups[6].Value : "";
            // Only texture and texture2D count as textures here, so texture3D or textureCube reach
            // the unsupported-type error below in this stub; MonoGame's effect compiler takes them
            // as Texture3D and TextureCube parameters.
            if (Regex.IsMatch(type, @"^texture(2D)?$", RegexOptions.IgnoreCase))
            {
                parameter.Class = Parameter.ClassObject;
                parameter.Type = Parameter.TypeTexture2D;
                Parameters.Add(parameter);
                Blank(from, to);
                return;
            }
            if (Regex.IsMatch(type, @"^sampler(2D)?$", RegexOptions.IgnoreCase))
            {
                SamplerDecl sampler = new SamplerDecl();
                sampler.Name = name;
                sampler.Register = m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : -1;
                Samplers.Add(sampler);
                parameter.Class = Parameter.ClassObject;
                parameter.Type = Parameter.TypeTexture2D;
                Parameters.Add(parameter);
                return;
            }

            Match t = Regex.Match(type, @"^(float|half|int|bool)(\d)?(?:x(\d))?$");
            if (!t.Success)
            {
                throw new FormatException("the type " + type + " of " + name + " is not supported");
            }
            parameter.Type = t.Groups[1].Value == "int" ? Parameter.TypeInt32
                           : t.Groups[1].Value == "bool" ? Parameter.TypeBool : Parameter.TypeSingle;
            parameter.Rows = 1;
            parameter.Columns = 1;
            parameter.Class = Parameter.ClassScalar;
            if (t.Groups[3].Success)
            {
                parameter.Class = Parameter.ClassMatrix;
                parameter.Rows = byte.Parse(t.Groups[2].Value);
                parameter.Columns = byte.Parse(t.Groups[3].Value);
            }
            else if (t.Groups[2].Success)
            {
                parameter.Class = Parameter.ClassVector;
                parameter.Columns = byte.Parse(t.Groups[2].Value);
            }
            if (m.Groups[4].Success)
            {
                parameter.Elements = int.Parse(m.Groups[4].Value);
            }
            parameter.Data = new float[parameter.Rows * parameter.Columns * Math.Max(parameter.Elements, 1)];
            if (m.Groups[7].Success)
            {
                // Initial values: the numbers of the initializer, in order (type names dropped).
                string values = Regex.Replace(m.Groups[7].Value, @"\b[A-Za-z_]\w*\b", " ");
                int n = 0;
                foreach (Match number in Regex.Matches(values, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?"))
                {
                    if (n < parameter.Data.Length)
                    {
                        parameter.Data[n++] = float.Parse(number.Value, CultureInfo.InvariantCulture);
                    }
                }
            }
            Parameters.Add(parameter);
        }

        private static List<Variable> ReadVariables(string text, char separator)
        {
            List<Variable> variables = new List<Variable>();
            foreach (string part in text.Split(separator))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }
                Match m = Regex.Match(part.Trim(), @"^(?:(in|out|inout|uniform)\s+)?(\w+)\s+(\w+)\s*(?::\s*(\w+))?$");
                if (!m.Success)
                {
                    throw new FormatException("cannot read \"" + part.Trim() + "\"");
                }
                Variable variable = new Variable();
                variable.Modifier = m.Groups[1].Value;
                variable.Type = m.Groups[2].Value;
                variable.Name = m.Groups[3].Value;
                variable.Semantic = m.Groups[4].Success ? m.Groups[4].Value : null;
                variables.Add(variable);
            }
            return variables;
        }

        private static List<KeyValuePair<string, string>> ReadAssignments(string body)
        {
            List<KeyValuePair<string, string>> assignments = new List<KeyValuePair<string, string>>();
            foreach (string part in body.Split(';'))
            {
                if (part.Trim().Length == 0)
                {
                    continue;
                }
                Match m = Regex.Match(part.Trim(), @"^(\w+)\s*=\s*(.+)$", RegexOptions.Singleline);
                if (!m.Success)
                {
                    throw new FormatException("cannot read \"" + part.Trim() + "\"");
                }
                assignments.Add(new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value.Trim()));
            }
            return assignments;
        }

        private static Technique ReadTechnique(string name, string body)
        {
            Technique technique = new Technique();
            technique.Name = name;
            foreach (Match m in Regex.Matches(body, @"\bpass\s*(\w*)\s*\{([^}]*)\}"))
            {
                Pass pass = new Pass();
                pass.Name = m.Groups[1].Value;
                foreach (KeyValuePair<string, string> state in ReadAssignments(m.Groups[2].Value))
                {
                    Match shader = Regex.Match(state.Value, @"^compile\s+\w+\s+(\w+)\s*\(\s*\)$");
                    string entry = shader.Success ? shader.Groups[1].Value : null;
                    if (!shader.Success && state.Value != "null")
                    {
                        throw new FormatException("cannot read the shader \"" + state.Value + "\"");
                    }
                    if (state.Key.Equals("VertexShader", StringComparison.OrdinalIgnoreCase))
                    {
                        pass.VertexShader = entry;
                    }
                    else if (state.Key.Equals("PixelShader", StringComparison.OrdinalIgnoreCase))
                    {
                        pass.PixelShader = entry;
                    }
                    else
                    {
                        // Any pass state other than VertexShader and PixelShader throws in this
                        // stub, unlike MonoGame's effect compiler, which also takes render states
                        // such as blend, depth and cull settings inside a pass.
                        throw new FormatException("the pass state " + state.Key + " is not supported");
                    }
                }
                technique.Passes.Add(pass);
            }
            return technique;
        }

        private static SamplerDecl ReadSamplerState(string name, string body)
        {
            SamplerDecl sampler = new SamplerDecl();
            sampler.Name = name;
            sampler.HasState = true;
            sampler.AddressU = sampler.AddressV = sampler.AddressW = 0;
            bool pointMin = false, pointMag = false;
            foreach (KeyValuePair<string, string> state in ReadAssignments(body))
            {
                string value = state.Value.Trim('(', ')', '<', '>', ' ');
                switch (state.Key.ToLowerInvariant())
                {
                    case "texture":
                        sampler.Texture = value;
                        break;
                    case "addressu":
                        sampler.AddressU = AddressMode(value);
                        break;
                    case "addressv":
                        sampler.AddressV = AddressMode(value);
                        break;
                    case "addressw":
                        sampler.AddressW = AddressMode(value);
                        break;
                    case "minfilter":
                        pointMin = value.Equals("Point", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "magfilter":
                        pointMag = value.Equals("Point", StringComparison.OrdinalIgnoreCase);
                        break;
                    // MipFilter is read and dropped in this stub, while MonoGame's effect compiler
                    // folds it into the sampler's TextureFilter.
                    case "mipfilter":
                        break;
                    // Other sampler states, such as MaxAnisotropy or BorderColor, throw in this
                    // stub; MonoGame's effect compiler accepts them.
                    default:
                        throw new FormatException("the sampler state " + state.Key + " is not supported");
                }
            }
            // TextureFilter: Linear = 0, Point = 1.
            sampler.Filter = (byte)(pointMin && pointMag ? 1 : 0);
            return sampler;
        }

        /// <summary>
        /// TextureAddressMode: Wrap = 0, Clamp = 1, Mirror = 2, Border = 3.
        /// </summary>
        private static byte AddressMode(string value)
        {
            int mode = Array.FindIndex(new[] { "wrap", "clamp", "mirror", "border" },
                                       s => s == value.ToLowerInvariant());
            if (mode < 0)
            {
                throw new FormatException("the address mode " + value + " is not supported");
            }
            return (byte)mode;
        }

        /// <summary>
        /// glslang does not take a vertex shader's POSITION output for gl_Position, so it is
        /// renamed SV_Position in the output struct, the return semantic or the out parameter.
        /// </summary>
        private void RenameVertexPositions()
        {
            string text = new string(output);
            foreach (Technique technique in Techniques)
            {
                foreach (Pass pass in technique.Passes)
                {
                    Function function;
                    if (pass.VertexShader == null || !Functions.TryGetValue(pass.VertexShader, out function))
                    {
                        continue;
                    }
                    List<Variable> outputs = new List<Variable>();
                    List<Variable> members;
                    if (Structs.TryGetValue(function.ReturnType, out members))
                    {
                        outputs.AddRange(members);
                        text = Regex.Replace(text, @"(\bstruct\s+" + function.ReturnType + @"\s*\{[^}]*?:\s*)POSITION0?\b",
                                             "$1SV_Position", RegexOptions.IgnoreCase);
                    }
                    if (IsPosition(function.ReturnSemantic))
                    {
                        function.ReturnSemantic = "SV_Position";
                        text = Regex.Replace(text, @"(\b" + pass.VertexShader + @"\s*\([^)]*\)\s*:\s*)POSITION0?\b",
                                             "$1SV_Position", RegexOptions.IgnoreCase);
                    }
                    foreach (Variable parameter in function.Parameters)
                    {
                        if (parameter.Modifier == "out" && IsPosition(parameter.Semantic))
                        {
                            parameter.Semantic = "SV_Position";
                            text = Regex.Replace(text, @"(\bout\s+\w+\s+" + parameter.Name + @"\s*:\s*)POSITION0?\b",
                                                 "$1SV_Position", RegexOptions.IgnoreCase);
                        }
                    }
                    foreach (Variable variable in outputs)
                    {
                        if (IsPosition(variable.Semantic))
                        {
                            variable.Semantic = "SV_Position";
                        }
                    }
                }
            }
            output = text.ToCharArray();
        }

        private static bool IsPosition(string semantic)
        {
            return semantic != null && Regex.IsMatch(semantic, @"^POSITION0?$", RegexOptions.IgnoreCase);
        }
    }
}
