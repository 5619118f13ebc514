/*
 * Holds a stair's footprint size, 7.5 long by 2.7 wide by default, and callers can change both.
 */
using Rhino.Commands;
using Rhino.Geometry;
using MySql.Data;
using MySql.Data.MySqlClient;
using MyToolkit;

namespace AutoPlanning
{
    public class StairCase
    {
        public double Length { get; set; } = 7.5;
        public double Width { get; set; } = 2.7;
        public StairCase()
        {

        }
    }
}
