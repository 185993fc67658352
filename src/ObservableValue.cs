/*
 * Tracks a value together with its initial and last-committed versions, and notifies two groups of
 * handlers: value-changed handlers on every real change, and Subscribe handlers only when the
 * modified state flips. CompareTo decides equality throughout. SetValue, Reset and Commit keep
 * isUnmodified equal to whether the current value compares equal to the committed one.
 */
using System;

public class ObservableValue<T0> : ISubscribable where T0 : IComparable {
    private T0 initialValue;

    private T0 committedValue;

    private T0 currentValue;

    private event Action<object> valueChanged;

    private event Action<object> modifiedChanged;

    /// <summary>
    /// Starts true because all three values begin equal.
    /// </summary>
    private bool isUnmodified = true;

    public ObservableValue(T0 value) {
        initialValue = value;
        committedValue = value;
        currentValue = value;
    }

    public T0 GetValue() {
        return currentValue;
    }

    public void SetValue(T0 value) {
        // Setting a value that compares equal to the current one returns early and fires no event.
        bool changed = value.CompareTo(currentValue) != 0;
        if (!changed) {
            return;
        }
        currentValue = value;
        bool wasUnmodified = isUnmodified;
        isUnmodified = value.CompareTo(committedValue) == 0;
        if (valueChanged != null) {
            valueChanged(this);
        }
        // Fires only on a flip. For example, with 5 committed, setting 7 and then 8 raises it
        // once, and setting 5 again raises it a second time.
        if (modifiedChanged != null && wasUnmodified != isUnmodified) {
            modifiedChanged(this);
        }
    }

    public void AddValueChanged(Action<object> handler) {
        valueChanged += handler;
    }

    public void RemoveValueChanged(Action<object> handler) {
        valueChanged -= handler;
    }

    public void Subscribe(Action<object> handler) {
        modifiedChanged += handler;
    }

    public void Unsubscribe(Action<object> handler) {
        modifiedChanged -= handler;
    }

    public bool IsModified() {
        return !isUnmodified;
    }

    /// <summary>
    /// Returns to the initial value rather than the committed one, so after a Commit it can leave
    /// IsModified true.
    /// </summary>
    public void Reset() {
        SetValue(initialValue);
    }

    /// <summary>
    /// Raises modifiedChanged only if the value was modified, and never raises valueChanged.
    /// </summary>
    public void Commit() {
        committedValue = GetValue();
        bool wasUnmodified = isUnmodified;
        isUnmodified = true;
        if (modifiedChanged != null && wasUnmodified != isUnmodified) {
            modifiedChanged(this);
        }
    }

    public static implicit operator T0(ObservableValue<T0> observable) {
        return observable.GetValue();
    }

    public T0 CommittedValue() {
        return committedValue;
    }

    public T0 InitialValue() {
        return initialValue;
    }
}
