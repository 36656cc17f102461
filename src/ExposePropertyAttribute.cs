/*
 * Declares an empty marker attribute that may be applied only to properties.
 */
using System;

[AttributeUsage(AttributeTargets.Property)]
public class ExposePropertyAttribute : Attribute
{
}
