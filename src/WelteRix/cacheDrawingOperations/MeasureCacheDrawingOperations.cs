/*
 * Records drawing calls for a measure so they can be replayed later. Six small value classes each
 * capture the arguments of one DrawPerformer call, and MeasureCacheDrawingOperations keeps one
 * list per kind. There are no add methods, so callers fill the cache by adding to the lists
 * returned from its getters. drawCacheMeasure then replays every list against a DrawPerformer,
 * kind by kind in a fixed order and, within each kind, in insertion order. Nothing is cleared
 * after replay, so the same cache can be drawn any number of times.
 */
using System.Collections.Generic;
using WelteRix.environmentModels;
namespace WelteRix.cacheDrawingOperations
{
	/// <summary>
	/// Holds the arguments of one DrawPerformer.drawLine call; the fields are set only in the
	/// constructor, so an instance never changes after it is created.
	/// </summary>
	public class drawLine
	{
		float x0=0;
		float y0=0;
		float x1=0;
		float y1=0;
		float strokeWidth;

		public drawLine(float x0, float y0, float x1, float y1, float strokeWidth)
		{
			this.x0=x0;
			this.y0=y0;
			this.x1=x1;
			this.y1=y1;
			this.strokeWidth=strokeWidth;
		}		public float getX0()
		{
			return x0;
		}		public float getY0()
		{
			return y0;
		}		public float getX1()
		{
			return x1;
		}		public float getY1()
		{
			return y1;
		}		public float getStrokeWidth()
		{
			return strokeWidth;
		}	}	public class drawPath
	{

		float  x1;
		float  y1;
		float xm1;
		float  ym1;
		float xm2;
		float  ym2;
		float x2;
		float  y2;
		float grosor;

		/// <summary>
		/// Stores four coordinate pairs and grosor exactly as given. drawMeasurePathList passes
		/// them back in this same order (x1,y1, xm1,ym1, xm2,ym2, x2,y2, grosor), so the
		/// constructor and the replay call must keep matching argument order.
		/// </summary>
		public drawPath(float  x1, float y1,float xm1, float ym1,float xm2, float ym2,float x2, float y2, float grosor)
		{
			this.x1=x1;
			this.y1=y1;
			this.xm1=xm1;
			this.ym1=ym1;
			this.xm2=xm2;
			this.ym2=ym2;
			this.x2=x2;
			this.y2=y2;
			this.grosor=grosor;

		}		public float getX1()
		{
			return x1;
		}		public float getY1()
		{
			return y1;
		}		public float getXm1()
		{
			return xm1;
		}		public float getYm1()
		{
			return ym1;
		}		public float getXm2()
		{
			return xm2;
		}		public float getYm2()
		{
			return ym2;
		}		public float getX2()
		{
			return x2;
		}		public float getY2()
		{
			return y2;
		}		public float getGrosor()
		{
			return grosor;
		}	}	public class drawPoint
	{

		float x;
		float y;
		float strokeWidth;

		/// <summary>
		/// Holds the arguments of one DrawPerformer.drawPoint call, which stay unchanged after
		/// construction.
		/// </summary>
		public drawPoint(float x, float y, float strokeWidth)
		{
			this.x=x;
			this.y=y;
			this.strokeWidth=strokeWidth;
		}		public float getX()
		    {
			return x;
		}		public float getY()
		{
			return y;
		}		public float getStrokeWidth()
		{
			return strokeWidth;
		}	}	public class drawRotatedGlissando
    {	
		double angulo;
		double distance;
		WelteRix.utilities.PointF pointStartGlissando;
		string glissandoChar;
		float fontSize;
		float fontScaleWidth;
		int allign;
		/// <summary>
		/// Holds every argument of one DrawPerformer.drawRotatedGlissando call; the getters return
		/// them unchanged, and replay passes them in constructor order.
		/// </summary>
		public drawRotatedGlissando(double angulo, double distance, WelteRix.utilities.PointF pointStartGlissando, string glissandoChar, float fontSize, float fontScaleWidth,int allign)
        {
			this.angulo=angulo;
			this.distance=distance;
			this.pointStartGlissando=pointStartGlissando;
			this.glissandoChar=glissandoChar;
			this.fontSize=fontSize;
			this.fontScaleWidth=fontScaleWidth;
			this.allign=allign;
        }		public double getAngulo()
		{
			return angulo;
		}
		public double getDistance()
		{
			return distance;
		}
		public WelteRix.utilities.PointF getPointStartGlissando()
		{
			return pointStartGlissando;
		}
		public string getGlissandoChar()
		{
			return glissandoChar;
		}
		public float getFontSize()
		{
			return fontSize;
		}
		public float getFontScaleWidth()
		{
			return fontScaleWidth;
		}
		public int getAllign()
		{
			return allign;
		}
	}	public class drawTextForteSymbol
	{

		string val;
	    float x;
	    float y;
	    float fontSize;
	    float fontScaleWidth;
	    int allign;

		/// <summary>
		/// Captures one forte-symbol text call; unlike drawTextNormalSymbol, it carries
		/// fontScaleWidth and has no typeFace.
		/// </summary>
		public drawTextForteSymbol(string val,float x,float y,float fontSize,float fontScaleWidth,int allign)
		{
			this.val=val;
			this.x=x;
			this.y=y;
			this.fontSize=fontSize;
			this.fontScaleWidth=fontScaleWidth;
			this.allign=allign;
		}		public string getVal()
		{
			return val;
		}		public float getX()
		{
			return x;
	}		public float getY()
		{
			return y;
		}		public float getFontSize()
		{
			return fontSize;
		}		public float getFontScaleWidth()
		{
			return fontScaleWidth;
		}		public int getAllign()
		{
			return allign;
		}	}
	public class drawTextNormalSymbol
	{
		string val;
	    float x;
	    float y;
	    float fontSize;
	    int allign;
		int typeFace;

		/// <summary>
		/// Captures one normal-symbol text call, with typeFace taking the place of the width scale
		/// used by drawTextForteSymbol.
		/// </summary>
		public drawTextNormalSymbol(string val,float x,float y,float fontSize, int allign, int typeFace)
		{
			this.val=val;
			this.x=x;
			this.y=y;
			this.fontSize=fontSize;
			this.allign=allign;
			this.typeFace=typeFace;
		}		public string getVal()
		{
			return val;
		}		public float getX()
		{
			return x;
		}		public float getY()
		{
			return y;
		}		public float getFontSize()
		{
			return fontSize;
		}		public int getAllign()
		{
			return allign;
		}		public int getTypeFace()
		{
			return typeFace;
		}	}
	/// <summary>
	/// One instance per cached measure; each list maps one-to-one to a DrawPerformer method.
	/// </summary>
	public class MeasureCacheDrawingOperations
	{
	        List<drawLine> drawLineList;
        List<drawPath> drawPathList;
        List<drawPoint> drawPointList;
        List<drawRotatedGlissando> drawRotatedGlissandoList;
        List<drawTextForteSymbol> drawTextForteSymbolList;
        List<drawTextNormalSymbol> drawTextNormalSymbolList;
		/// <summary>
		/// Returns the stored list itself, not a copy, so adding to the result is how entries enter
		/// the cache, and clearing the result empties the cache.
		/// </summary>
		public List<drawLine> getDrawLineList()
        {
            return drawLineList;
        }
		public List<drawPath> getDrawPathList()
		{
			return drawPathList;
		}
		public List<drawPoint> getDrawPointList()
		{
			return drawPointList;
		}
		public List<drawRotatedGlissando> getDrawRotatedGlissandoList()
		{
			return drawRotatedGlissandoList;
		}
		public List<drawTextForteSymbol> getDrawTextForteSymbolList()
		{
			return drawTextForteSymbolList;
		}
		public List<drawTextNormalSymbol> getDrawTextNormalSymbolList()
		{
			return drawTextNormalSymbolList;
		}
		/// <summary>
		/// Every list starts empty and no code here reassigns it, so the getters and the replay
		/// loops never see a null list.
		/// </summary>
		public MeasureCacheDrawingOperations()
		{
			drawLineList = new List<drawLine>();
			drawPathList = new List<drawPath>();
			drawPointList = new List<drawPoint>();
			drawRotatedGlissandoList = new List<drawRotatedGlissando>();
			drawTextForteSymbolList = new List<drawTextForteSymbol>();
			drawTextNormalSymbolList = new List<drawTextNormalSymbol>();
		}
		/// <summary>
		/// Issues calls in a fixed order: lines, paths, points, glissandos, forte text, then normal
		/// text. On a surface where later calls paint over earlier ones, the text ends up above the
		/// lines. Empty lists simply produce no calls.
		/// </summary>
		public void drawCacheMeasure(DrawPerformer drawPerformer)
		{
			drawMeasureLineList(drawPerformer);
			drawMeasurePathList(drawPerformer);
			drawMeasurePointList(drawPerformer);
			drawMeasureRotatedGlissando(drawPerformer);
			drawMeasureTextForteSymbolList(drawPerformer);
			drawMeasureTextNormalSymbolList(drawPerformer);
		}
		private void drawMeasureLineList(DrawPerformer drawPerformer)
		{
			foreach (drawLine draw in drawLineList)
			{
				// Each entry yields exactly one call, in the order the entries were added.
				drawPerformer.drawLine(draw.getX0(), draw.getY0(), draw.getX1(), draw.getY1(), draw.getStrokeWidth());
			}
		}		private void drawMeasurePathList(DrawPerformer drawPerformer)
		{
			foreach (drawPath draw in drawPathList)
			{
				drawPerformer.drawPath(draw.getX1(), draw.getY1(), draw.getXm1(), draw.getYm1(), draw.getXm2(), draw.getYm2(), draw.getX2(), draw.getY2(), draw.getGrosor());
			}
		}		private void drawMeasurePointList(DrawPerformer drawPerformer)
		{
			foreach (drawPoint draw in drawPointList)
			{
				drawPerformer.drawPoint(draw.getX(), draw.getY(), draw.getStrokeWidth());
			}
		}		private void drawMeasureRotatedGlissando(DrawPerformer drawPerformer)
		{
			foreach (drawRotatedGlissando draw in drawRotatedGlissandoList)
			{
				// The arguments go back in the same order the constructor took them.
				drawPerformer.drawRotatedGlissando(draw.getAngulo(), draw.getDistance(), draw.getPointStartGlissando(), draw.getGlissandoChar(), draw.getFontSize(), draw.getFontScaleWidth(), draw.getAllign());
			}
		}		private void drawMeasureTextForteSymbolList(DrawPerformer drawPerformer)
		{
			foreach (drawTextForteSymbol draw in drawTextForteSymbolList)
			{
				drawPerformer.drawTextForteSymbol(draw.getVal(), draw.getX(), draw.getY(), draw.getFontSize(), draw.getFontScaleWidth(), draw.getAllign());
			}
		}		private void drawMeasureTextNormalSymbolList(DrawPerformer drawPerformer)
		{
			foreach (drawTextNormalSymbol draw in drawTextNormalSymbolList)
		    {
				// typeFace is passed last, after allign, matching the constructor order of
				// drawTextNormalSymbol.
				drawPerformer.drawTextNormalSymbol(draw.getVal(), draw.getX(), draw.getY(), draw.getFontSize(), draw.getAllign(), draw.getTypeFace());
			}
		}	}
}
