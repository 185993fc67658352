// Stand-in for Silverlight's System.Windows.Media.Effects: effects keep their settings; nothing is drawn.
using System;

namespace System.Windows.Media.Effects {
	public abstract class Effect : DependencyObject {
	}

	public sealed class BlurEffect : Effect {
		public double Radius { get; set; } = 5;
	}

	public abstract class ShaderEffect : Effect {
	}
}
