using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

/// <summary>
/// Lets callers test readiness before using the object.
/// </summary>
public interface IStateChecker {
	bool IsReady();
}
