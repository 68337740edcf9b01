/*
 * Marks a method with the entry-point name it is exported under; it stores only that name.
 */
using System;

[AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public sealed class DllExportAttribute : Attribute
{
    private string m_EntryPoint;

    public string EntryPoint
    {
        get { return m_EntryPoint; }
        set { m_EntryPoint = value; }
    }
}
