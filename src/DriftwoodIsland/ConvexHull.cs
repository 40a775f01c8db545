/*
 * Builds the convex hull of a point list in the XY plane with Andrew's monotone chain. The z of
 * each point is ignored. It sorts the points in place, then makes two stack passes. The forward
 * pass gives the lower hull and the reverse pass gives the upper hull. Each pass pops points that
 * do not make a strict left turn, according to cross.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DriftwoodIsland
{
    public static class ConvexHull
    {
        /// <summary>
        /// Returns the z component of (A−O)×(B−O). It is positive for a counter-clockwise turn, so
        /// O(0,0), A(1,0), B(0,1) gives 1·1−0·0 = 1. It is zero when the points are collinear.
        /// </summary>
        public static float cross(Vector2 O, Vector2 A, Vector2 B)
        {
            return (A.x - O.x) * (B.y - O.y) - (A.y - O.y) * (B.x - O.x);
        }

        //  P上找出的凸包
        public static List<Vector3> convex_hull(List<Vector3> P)
        {
            //  若P的个数小于2，则直接返回null
            if (P.Count < 2)
            {
                return null;
            }
            // This sort reorders the caller's list.
            P.Sort((a, b) =>
            {
                if (a.x == b.x)
                {
                    return a.y.CompareTo(b.y);
                }
                return a.x > b.x ? 1 : -1;
            });

            //  将顶点x升序排列，相同的比较y的大小
            
            List<Vector3> H = new List<Vector3>();
            //  凸包上的顶点集合

            for (int i = 0; i < P.Count; ++i)
            {//  依次遍历每个顶点
                while (H.Count >= 2 && cross(H[H.Count - 2], H[H.Count - 1], P[i]) <= 0)
                {
                    //  将最后入栈的点移除，直到点P[i]不在凸包内才终止移除操作
                    H.RemoveAt(H.Count - 1);
                }
                H.Add(P[i]);
                //  将点P[i]压入凸包上点集（栈结构）
            }
            List<Vector3> H1 = new List<Vector3>();
            for (int i = P.Count - 1; i >= 0; i--)
            {
                while (H1.Count >= 2 && cross(H1[H1.Count - 2], H1[H1.Count - 1], P[i]) <= 0)
                {
                    H1.RemoveAt(H1.Count - 1);
                }
                H1.Add(P[i]);

            }
            // Each pass ends on the other pass's starting point, so one copy is dropped from each.
            // With two points, [p0,p1] and [p1,p0] become [p0] and [p1], giving [p0,p1].
            H.RemoveAt(H.Count - 1);
            H1.RemoveAt(H1.Count - 1);
            H.AddRange(H1);
            //  组合两个凸包得到完整凸包
            return H;
        }
    }



}
