/*
 * Declares QVMethod, an empty attribute class with no members or usage settings.
 */
using System;

namespace ESWebService.Utils
{
    public class QVMethod : Attribute
    {

    }
}
