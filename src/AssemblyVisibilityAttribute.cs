/*
 * An assembly-level attribute that holds one flag, fixed by its constructor, and an enabled switch
 * that starts true and can be changed later through SetEnabled.
 */
using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
[AttributeUsage(AttributeTargets.Assembly, AllowMultiple=false, Inherited=false)]
internal sealed class AssemblyVisibilityAttribute : Attribute {
    private bool flag;
    private bool enabled;
    #region  Constructors

    public AssemblyVisibilityAttribute(bool flag) {
        this.flag = flag;
        enabled = true;
    }

    #endregion

    #region Methods

    public bool GetFlag() {
        return flag;
    }

    public bool IsEnabled() {
        return enabled;
    }

    public void SetEnabled(bool value) {
        enabled = value;
    }

    #endregion
}
