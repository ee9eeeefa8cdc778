/*
 * Holds raw X and Y values with one color string for each; the second constructor copies all four
 * fields from another point, so the two instances can then change independently.
 */
using System.Windows.Forms;

namespace ZendaTia
{
    public class ColorDataPoint
    {
        public double xRaw;
        public double yRaw;
        public string strColorX;
        public string strColorY;

        public ColorDataPoint(double xData, double yData, string xColor, string yColor) 
        {
            xRaw = xData;
            yRaw = yData;
            strColorX = xColor;
            strColorY = yColor;
        }
        
        public ColorDataPoint(ColorDataPoint MyData)
        {
            xRaw = MyData.xRaw;
            yRaw = MyData.yRaw;
            strColorX = MyData.strColorX;
            strColorY = MyData.strColorY;
        }
    }

}
