using System.Collections.Generic;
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

    private readonly Dictionary<string, object> values = new Dictionary<string, object>();

    protected ShaderEffectBase(string shaderName, object[] parameters) {
        for (int i = 0; i + 2 < parameters.Length; i += 3) {
            SetParameter((string)parameters[i + 1], parameters[i + 2]);
        }
    }

    /// <summary>
    /// Sets a parameter: a brush (or null) for a sampler, a number for a double, a Color for a
    /// colour.
    /// </summary>
    public void SetParameter(string name, object value) {
        values[name] = value;
    }
}
