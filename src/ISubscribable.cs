/*
 * Declares a modified check plus adding and removing Action<object> handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

public interface ISubscribable {

	bool IsModified();
	void Subscribe(Action<object> handler);
	void Unsubscribe(Action<object> handler);
}
