/*
 * Marker attribute with no members and no usage restrictions, so it carries no data.
 */
using System;

namespace JaldaTo.Utils.Typescript;

public class CfgTypescriptGeneratorAttribute:Attribute
{
}
