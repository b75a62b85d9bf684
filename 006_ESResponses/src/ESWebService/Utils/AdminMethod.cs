using System;

namespace ESWebService.Utils
{
    // Attribute applied to machine methods that require administrator rights
    public class AdminMethod : Attribute
    {

    }
}
