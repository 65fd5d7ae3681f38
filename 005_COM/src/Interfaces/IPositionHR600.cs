/*
 * Extends IPosition with saving and reloading a position under a named section of a
 * PridanexXmlParameter store, plus checks that compare given axis values or test an axis against a
 * left and a right bound.
 */
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl.Interfaces;

namespace COM.Interfaces
{
   public interface IPositionHR600 :IPosition
    {
       void SavePosition(PridanexXmlParameter pridanexXmlParameter, string section);

       void RefreshPosition(PridanexXmlParameter pridanexXmlParameter, string section);

       bool IsValidAndCompareX(int x);

       bool IsValidAndCompareY(int y);

       bool IsValidAndCompareZ(int z);

       bool IsValidAndComparePhi(int phi);

       bool IsValidAndCompareAll(int x,int y,int z,int phi);

       bool IsValidPositionX(int xLeft, int xRight);

       bool IsValidPositionY(int yLeft, int yRight);

       bool IsValidPositionZ(int zLeft, int zRight);
    }
}
