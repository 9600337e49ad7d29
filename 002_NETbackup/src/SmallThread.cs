using System;
using System.Windows.Forms;

namespace NETbackup
{
    #region definizione delegati

    public delegate void DelegateListBoxAddString(String s);
    public delegate bool DelegateIsItemChecked(int index);
    public delegate void DelegateEnableLAbel2(int value);
    public delegate DateTime DelegateGetEndTime();
    public delegate DateTime DelegateGetStartTime();
    public delegate int DelegateGetFilelistCount(int index, int iRemoteDirIndex);
    public delegate void DelegateFilelistCopy(int index, int iRemoteDirIndex, RemoteFilesList[] rfl);
    public delegate void DelegateIncrementProgBar(int value);
    public delegate void DelegateThreadFinished();
    public delegate string DelegateGetTextBox1();
    public delegate string DelegateGetTextBox2();
    public delegate string DelegateGetTextBox3();
    public delegate CheckState DelegateGetCheckStateCheckBox1();
    public delegate void DelegateSetLabel5(string s);

    #endregion
}
