using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;

/// <summary>
/// A pixel-shader effect with named parameters. The constructor takes the shader's name and its
/// parameters in groups of three: kind, name, default value (null for samplers).
/// </summary>
public abstract class ShaderEffectBase : ShaderEffect {
    public enum ParameterKind {
        Sampler,
        Double,
        Color
    }

    public readonly string ShaderName;
    private readonly Dictionary<string, ParameterKind> kinds = new Dictionary<string, ParameterKind>();
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    protected ShaderEffectBase(string shaderName, object[] parameters) {
        ShaderName = shaderName;
        for (int i = 0; i + 2 < parameters.Length; i += 3) {
            string name = (string)parameters[i + 1];
            kinds[name] = (ParameterKind)parameters[i];
            SetParameter(name, parameters[i + 2]);
        }
    }

    /// <summary>
    /// Sets a parameter: a brush (or null) for a sampler, a number for a double, a Color for a
    /// colour. Unknown names and values of another kind throw.
    /// </summary>
    public void SetParameter(string name, object value) {
        ParameterKind kind;
        if (!kinds.TryGetValue(name, out kind)) throw new ArgumentException(name);
        if (kind == ParameterKind.Double) value = Convert.ToDouble(value);
        else if (kind == ParameterKind.Sampler ? value != null && !(value is Brush) : !(value is Color)) throw new ArgumentException(name);
        values[name] = value;
    }

    /// <summary>
    /// The current value of a parameter.
    /// </summary>
    public object GetParameter(string name) {
        return values[name];
    }
}
