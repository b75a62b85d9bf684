/*
 * Each row is a list of string values, one per column, in field order.
 */
namespace DrameVel
{
	using System;
	using System.Collections.Generic;


    // Row Class
	public class QvxRow : List<string>
    {
        public QvxRow(IEnumerable<String> values)
        {
            AddRange(values);
        }
    }
}
