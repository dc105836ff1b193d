/*
 * Geometry tests for collision: closest points between segments, lines and points; hits of
 * segments and lines against planes, spheres, triangles, boxes, cylinders and capsules;
 * separating-axis overlap of boxes; triangle–triangle intersection; and helpers for normals,
 * bounds and rotations. Most tests return whether a hit occurred and report a point through out
 * parameters, which are assigned even on a miss. Compound tests chain simpler ones: Line_Dot and
 * Line_Line underlie the cylinder and capsule tests, and Dot_Triangle with PlaneNormal's winding
 * underlies the sphere, box and capsule triangle tests. The nested box structs cache corners and
 * bounds that Update must refresh after their position, size or rotation change.
 */
using System;

using Microsoft     .Xna            .Framework;
using Microsoft     .Xna            .Framework .Graphics;

namespace BraveFen {
    /// <summary>
    /// Only static methods, private constants and nested value types live here, so the tests keep
    /// no mutable state between calls and can be called in any order. Value-parameter overloads
    /// copy their arguments and forward them to the ref overloads, which do the work.
    /// </summary>
    public class AsCollision {
        /// <summary>
        /// One bit per face of an axis-aligned box, set by calc_outcode for a point that lies
        /// beyond that face. X uses RIGHT for beyond the max and LEFT for beyond the min, Y uses
        /// TOP and BOTTOM, and Z uses BACK for the max side and FRONT for the min side. Line_Box
        /// ANDs two codes: a shared bit means both ends of a segment lie beyond the same face.
        /// </summary>
        private const ulong CLIP_RIGHT  = 0x0001;
        private const ulong CLIP_LEFT   = 0x0002;
        private const ulong CLIP_TOP    = 0x0004;
        private const ulong CLIP_BOTTOM = 0x0008;
        private const ulong CLIP_FRONT  = 0x0010;
        private const ulong CLIP_BACK   = 0x0020;

        /// <summary>
        /// 線分と点の最近接点の取得(ベクトルA→B　最近接点　点X)
        /// 2007.05.08 BraveFen.cs変更
        /// </summary>
        public static bool Line_Dot( ref Vector3 pLineA, ref Vector3 pLineB ,  ref Vector3 pDot , out Vector3 pResultP ) {
            // Projects pDot onto the line through pLineA and pLineB with t = (pDot − A)·(B − A) /
            // |B − A|². The point is on the infinite line even when false is returned; true means
            // 0 ≤ t ≤ 1, so the foot lies on the segment, ends included. For A = (0,0,0), B =
            // (2,0,0) and pDot = (3,1,0): piko = (2,0,0), t = 6 / 4 = 1.5, the result is (3,0,0)
            // and false. Several callers use only the bool, as an "is the foot within the span"
            // check, and measure the distance themselves.
            if ( pLineA != pLineB ) {
                Vector3 piko    = pLineB - pLineA;              // 正しい位置に置ける
                float   t  = Vector3.Dot( pDot-pLineA , piko ) / piko.LengthSquared() ;
                pResultP = pLineA + piko * t;
                if ( t < 0 ||  t > 1 ) {
                    return false;
                }
            }
            else {
                // A zero-length segment counts as a hit and answers with its single point,
                // whatever pDot is.
                pResultP = pLineA;
            }
            return true;
        }

        /// <summary>
        /// レイと点の最近接点の取得(ベクトルA　最近接点　点X)
        /// 2007.07.09
        /// </summary>
        public static Vector3 Ray_Dot( Vector3 pRayA, Vector3 pRayDirA, Vector3 pDot ) {
            // Copies the arguments into locals so they can be passed by ref, and returns the foot
            // point the ref overload computes.
            Vector3 pResultP;
            Ray_Dot( ref pRayA, ref pRayDirA, ref pDot, out pResultP );
            return pResultP;
        }
        public static void Ray_Dot( ref Vector3 pRayA, ref Vector3 pRayDirA, ref Vector3 pDot, out Vector3 pResultP ) {
            // The same projection as Line_Dot with no range check, so t may be negative and the
            // point may lie behind pRayA. The direction need not be unit length, since dividing by
            // its squared length cancels the scale: origin (0,0,0), direction (0,0,2) and pDot
            // (1,0,3) give t = 6 / 4 = 1.5 and the point (0,0,3).
            float t = Vector3.Dot( pDot - pRayA, pRayDirA ) / pRayDirA.LengthSquared();
            pResultP = pRayA + pRayDirA * t;

            return;
        }

        /// <summary>
        /// 線分A-線分Bの最近接点
        /// 2007.05.08　BraveFen.cs変更
        /// </summary>
        public static bool Line_Line( ref Vector3 pLineAA ,   ref Vector3 pLineAB ,
                                      ref Vector3 pLineBA ,   ref Vector3 pLineBB ,
                                      out Vector3 pResultAP , out Vector3 pResultBP) {
            // For clear statement
            if ( pLineAA != pLineAB && pLineBA != pLineBB ) {
                // u and v are the two segment directions and w runs from A's start to B's start.
                // The closest points are AA + s·u and BA + t·v, where s and t solve the two linear
                // equations that make the connecting vector perpendicular to both u and v.
                Vector3	        u	      = (pLineAB-pLineAA);
                Vector3	        v	      = (pLineBB-pLineBA);
                Vector3	        w	      = (pLineBA-pLineAA);

                double	aa		= u.LengthSquared();	// always >= 0
                double	bb		= v.LengthSquared();	// always >= 0
                float	ab		= Vector3.Dot( u, v );
                float	ac		= Vector3.Dot( w, u );
                float	bc		= Vector3.Dot( w, v );
                // d = |u|²|v|² − (u·v)², which by the Cauchy–Schwarz inequality is never negative
                // and is zero exactly when u and v are parallel. It is kept in double, and s and t
                // are cast back to float only after the division.
                double		    d		= aa*bb-Math.Pow( ab, 2 );// always >= 0

                float	s,t;
                // Parallel segments have no single closest pair, so the far ends are returned with
                // false; callers such as Capsule_Capsule then go on to their endpoint tests.
                if (d == 0) { pResultAP = pLineAB; pResultBP = pLineBB; return false;
                }   else {
                // Example: AA = (0,0,0), AB = (1,0,0), BA = (0.5,−0.5,1), BB = (0.5,0.5,1). Then u
                // = (1,0,0), v = (0,1,0), w = (0.5,−0.5,1), aa = bb = 1, ab = 0, ac = 0.5, bc =
                // −0.5 and d = 1, so s = 0.5 and t = 0.5, giving AP = (0.5,0,0) and BP =
                // (0.5,0,1), one unit apart.
                s		= (float) ((bb*ac - ab*bc)/ d);	// AP
                t		= (float) ((ab*ac - aa*bc)/ d);	// BP
                pResultAP	= pLineAA + s*u;
                pResultBP	= pLineBA + t*v;
                // Both points are written before the range checks, so on false the outputs are
                // still the closest points of the two infinite lines, possibly beyond either
                // segment.
                if ( s < 0 ||  s > 1 ) { return false ; }
                if ( t < 0 ||  t > 1 ) { return false ; }
                return true;}
            }
            else {
                // At least one segment is a single point here. If only one is, the problem reduces
                // to the foot of that point on the other segment; if both are, false is returned
                // even when the two points coincide.
                if (pLineAA != pLineAB) {
                    pResultBP = pLineBA;
                    return Line_Dot( ref pLineAA, ref pLineAB, ref pLineBA, out pResultAP );
                }
                else if (pLineBA != pLineBB) {
                    pResultAP = pLineAA;
                    return Line_Dot( ref pLineBA, ref pLineBB, ref pLineAA, out pResultBP );
                }
                else {
                    pResultAP = pLineAA;
                    pResultBP = pLineBA;
                    return false;
                }
            }
        }
        /// <summary>
        /// Copies the four ends so they can be passed by ref to the overload that does the work.
        /// </summary>
        public static bool Line_Line( Vector3 pLineAA , Vector3 pLineAB ,
                                      Vector3 pLineBA , Vector3 pLineBB ,
                                      out Vector3 pResultAP, out Vector3 pResultBP) {
            return Line_Line(
                ref pLineAA , ref pLineAB , ref pLineBA , ref pLineBB ,
                out pResultAP , out pResultBP);
        }

        /// <summary>
        /// 無限線
        /// 新交判定
        /// Line_Line 線分とほぼ同じ
        /// </summary>
        public static bool Ray_Ray( Vector3 pRayA, Vector3 pRayDirA,
                                    Vector3 pRayB, Vector3 pRayDirB,
                                    out Vector3 pResultAP, out Vector3 pResultBP) {
            return Ray_Ray( ref pRayA, ref pRayDirA, ref pRayB, ref pRayDirB, out pResultAP, out pResultBP );
        }
        public static bool Ray_Ray( ref Vector3 pRayA, ref Vector3 pRayDirA,
                                    ref Vector3 pRayB, ref Vector3 pRayDirB,
                                    out Vector3 pResultAP, out Vector3 pResultBP )
        {
            // Same solution as Line_Line applied to the two infinite lines through pRayA and
            // pRayB: s and t are not limited in either direction, so true says only that the
            // directions are not parallel. A zero direction also makes d zero, which returns false
            // with the two origins as outputs.
            Vector3 u       = pRayDirA;
            Vector3 v       = pRayDirB;
            Vector3 w       = pRayB - pRayA;

            double aa = u.LengthSquared();	// always >= 0
            double bb = v.LengthSquared();	// always >= 0
            float ab = Vector3.Dot( u, v );
            float ac = Vector3.Dot( w, u );
            float bc = Vector3.Dot( w, v );
            double d    = aa*bb-Math.Pow( ab, 2 );// always >= 0

            float s, t;
            if (d == 0) {
                pResultAP = pRayA;
                pResultBP = pRayB;
                return false;
            }
            else {
                s       = (float) ((bb*ac - ab*bc)/ d);	// AP
                t       = (float) ((ab*ac - aa*bc)/ d);	// BP
                pResultAP   = pRayA + s * u;
                pResultBP   = pRayB + t * v;
                return true;
            }
        }

        /// <summary>
        /// 線分PlaneとDotの判定しポジション返し
        /// </summary>
        public static bool Line_Plane( ref Vector3 pLineA , ref Vector3 pLineB , ref Vector3 planePos , ref Vector3 planeNormal , out Vector3 pResultP ) {
            // Intersects the segment with the plane through planePos with normal planeNormal,
            // returning true when the crossing lies within the segment, ends included. The branch
            // on the sign of (B − A)·n only changes which end the parameter is measured from; both
            // give the same point on the infinite line. Example: A = (0,0,0), B = (0,4,0), plane
            // through (0,1,0) with normal (0,1,0): dot = 4, num = 1, t = 0.25, crossing (0,1,0),
            // true.
            Vector3 apos;
            float dot;
            Vector3 pos0;
            float num;
            float t;

            Vector3 bpos;
            float rdot;
            float rt;
            if ( pLineA != pLineB ) {
                // 表
                apos    = pLineB - pLineA;
                dot = Vector3.Dot( apos , planeNormal );
                if ( dot > 0 ) {
                    pos0	= planePos - pLineA;			// 多角形から攻撃ベクトルを引いてマイナスにする。要するにAB間の距離
                    num	= Vector3.Dot( pos0 , planeNormal );	// ポリゴンとの正確な距離を求める
                    // t = ((P − A)·n) / ((B − A)·n) is the fraction of the segment needed to reach
                    // the plane; values outside 0..1 still give a point on the line, which is
                    // reported with false.
                    t	= num / dot;				// 目標距離
                    pResultP = new Vector3( pLineA.X + apos.X * t , pLineA.Y + apos.Y * t , pLineA.Z + apos.Z * t );
                    return ( t >= 0 && t <= 1 );
                }
                else if ( dot < 0 ) {
                    // 裏
                    apos    = - apos;
                    // Here the segment runs against the normal, so the roles flip: rt is measured
                    // from B along A − B with a positive divisor. rt equals 1 − t for the t of the
                    // other branch, so the 0..1 check describes the same condition.
                    dot = - dot;

                    bpos    = planePos - pLineB;
                    rdot    = Vector3.Dot( bpos , planeNormal );
                    rt      = rdot / dot;
                          pResultP = new Vector3( pLineB.X + apos.X * rt , pLineB.Y + apos.Y * rt , pLineB.Z + apos.Z * rt );
                    return ( rt >= 0 && rt <= 1 );
                }
                else {
                    // A zero dot means the segment is parallel to the plane or lies in it; B is
                    // reported and the result is false.
                    pResultP = pLineB;
                    return false;
                }
            }
            else {
                // A zero-length segment is projected onto the plane, which is exact only for a
                // unit normal, and is never a hit, even when it lies on the plane.
                float d = Dot_Plane( ref pLineA, ref planePos, ref planeNormal );
                pResultP = pLineA - planeNormal * d;
                return false;
            }
        }
        public static bool Ray_Plane( ref Vector3 pRayPosition , ref Vector3 pRayDirection , ref Vector3 planePos , ref Vector3 planeNormal , out Vector3 pResultP ) {
            // The same crossing as Line_Plane for an infinite line: the point is returned for any
            // t, including t < 0 behind pRayPosition, and false comes only when the direction is
            // parallel to the plane. In the negative branch both the divisor and the numerator
            // change sign, so t equals what the positive branch's formula gives.
            float dot = Vector3.Dot( pRayDirection, planeNormal );
            if ( dot > 0 ) {
                Vector3 pos0	    = planePos - pRayPosition;			// 多角形から攻撃ベクトルを引いてマイナスにする。要するにTritestAB間の距離
                float num = Vector3.Dot( pos0 , planeNormal );	        // ポリゴンとの正確な距離を求める
                float t	= num / dot;				                    // 目標距離
                pResultP = new Vector3( pRayPosition.X + pRayDirection.X * t , pRayPosition.Y + pRayDirection.Y * t , pRayPosition.Z + pRayDirection.Z * t );
                return true;
            }
            else if ( dot < 0 ) {
                // 裏
                dot = Vector3.Dot( pRayDirection , -planeNormal );

                Vector3 pos0 	= planePos - pRayPosition;
                float num = Vector3.Dot( pos0 , -planeNormal );
                float t   = num / dot;
                pResultP = new Vector3( pRayPosition.X + pRayDirection.X * t , pRayPosition.Y + pRayDirection.Y * t , pRayPosition.Z + pRayDirection.Z * t );
                return true;
            }
            else {
                pResultP = pRayPosition;
                return false;
            }
        }

        /// <summary>
        /// 線分と球の判定
        /// </summary>
        public static bool Line_Sphere( Vector3 v0 , Vector3 v1 , Sphere sphere , out Vector3 resultP ) {
            return Line_Sphere( ref v0, ref v1, ref sphere, out resultP );
        }
        public static bool Line_Sphere( Vector3 v0 , Vector3 v1 , Vector3 sPos , float sRadius , out Vector3 resultP ) {
            return Line_Sphere( ref v0, ref v1, ref sPos, sRadius, out resultP );
        }
        public static bool Line_Sphere( ref Vector3 v0 , ref Vector3 v1 , ref Sphere sphere , out Vector3 resultP ) {
            return Line_Sphere( ref v0, ref v1, ref sphere.pos, sphere.radius, out resultP );
        }
        /// <summary>
        /// Segment against sphere, surface included. When both ends are outside and the centre's
        /// foot lies off the segment, the nearest point of the segment is an end, already known to
        /// be outside, so the test stops early. Otherwise the foot on the infinite line is compared
        /// with the radius; when one end is inside, that foot may lie beyond the segment, but it is
        /// no further from the centre than that end, so the result is still true.
        /// </summary>
        public static bool Line_Sphere( ref Vector3 v0 , ref Vector3 v1 , ref Vector3 sPos , float sRadius , out Vector3 resultP ) {
            float	len;
            if ( v0 != v1 ) {
                Vector3 lineDir , vv0 , vv1;
                Vector3.Subtract(ref v1, ref v0, out lineDir);	// 線分V0,V1と球O
                len	= lineDir.LengthSquared() ;
                // v0 != v1 holds here, but a difference that small can square to zero in float,
                // and t would then divide by zero.
                if ( len == 0 ) { resultP = Vector3.Zero; return false; }
                else {
                Vector3.Subtract(ref sPos, ref v0, out vv0);	// 球がV0に近いかどうかチェック
                Vector3.Subtract(ref sPos, ref v1, out vv1);	// 球がV1に近いかどうかチェック
				
                // Example: v0 = (0,0,0), v1 = (10,0,0), centre (5,2,0), radius 3. Both ends are
                // √29 away, more than 3; t = 50 / 100 = 0.5, the foot is (5,0,0), and 4 ≤ 9 gives
                // true with resultP = (5,0,0).
                float	t = Vector3.Dot( vv0, lineDir ) / len;
                float	r = sRadius * sRadius;

                if ( vv0.LengthSquared() > r && vv1.LengthSquared() > r ) {
                    if ( t < 0 || 1 < t ) {
                        resultP = Vector3.Zero;
                        return false;
                    }
                }

                Vector3.Multiply(ref lineDir, t, out resultP);	// 距離算出
                Vector3.Add(ref v0, ref resultP, out resultP);
                Vector3 l;
                Vector3.Subtract(ref sPos, ref resultP, out l);
                return l.LengthSquared() <= r;
            } }
            else {
                // A single point is inside only when strictly closer than the radius, unlike the ≤
                // used above, so a point exactly on the surface is not a hit.
                resultP = v0;

                float	dl = Vector3.Distance( v0, sPos );
                return dl < sRadius;
            }
        }

        /// <summary>
        /// 線分とポリゴン(三角形)の判定をして、ポリゴンの貫通位置Returnします
        /// </summary>
        public static bool Line_Triangle( ref Vector3 l0 , ref Vector3 l1 , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out Vector3 resultP ) {
            Vector3 planeNormal;
            // The normal comes from the triangle's winding, as PlaneNormal orients it, and the ref
            // overload below does the work.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                Line_Triangle( ref l0 , ref l1 , ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP )
            );
        }
        public static bool Line_Triangle( ref Vector3 l0 , ref Vector3 l1 , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out Vector3 resultP ) {
            // For clear logic
            if ( l0 != l1 ) {
                // The direction is turned to face against the normal, which leaves the line itself
                // unchanged; Ray_Triangle then finds where that line meets the triangle, in front
                // of l0 or behind it.
                Vector3 dir = l1 - l0;
                dir.Normalize();
                if ( Vector3.Dot( dir , planeNormal ) > 0 ) {
                    dir	= - dir;
                }
                // The dot of (l0 − P) and (l1 − P) is negative only when the two ends lie on
                // opposite sides of P, so a hit counts only strictly between the ends; an end that
                // just touches the triangle gives zero and is rejected.
                return (
                    Ray_Triangle( ref l0 , ref dir , ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP )
                    &&
                    Vector3.Dot( l0 - resultP, l1 - resultP ) < 0
                );
            }
            else {
                // A single point hits only when its plane distance is exactly zero and it lies
                // over the triangle; no tolerance is applied.
                resultP = l0;
                return (
                    Dot_Plane( ref l0 , ref v0, ref planeNormal ) == 0
                    &&
                    Dot_Triangle( ref l0 , ref v0 , ref v1 , ref v2 , ref planeNormal )
                );
            }
        }

        /// <summary>
        /// レイ(線分)とポリゴン(三角形)の判定をして、ポリゴンの貫通位置Returnします
        /// </summary>
        public static bool Ray_Triangle( ref Vector3 Orig , ref Vector3 dir, ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out Vector3 resultP ) {
            Vector3 planeNormal;
            // Derives the normal from the winding and forwards to the overload that takes it.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                Ray_Triangle( ref Orig , ref dir, ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP )
            );
        }
        /// <summary>
        /// Möller–Trumbore intersection of a ray with a triangle. u and v stay scaled by det, so
        /// the range checks are made against det and no division is needed before a hit is known.
        /// </summary>
        public static bool Ray_Triangle( ref Vector3 Orig , ref Vector3 dir , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out Vector3 resultP ) {
            Vector3 edge1   = v1 - v0;
            Vector3 edge2   = v2 - v0;
            // Every miss returns with resultP left at Vector3.Zero.
            resultP = Vector3.Zero;

            Vector3 pvec    = Vector3.Cross( dir , edge2 );
            // det = edge1·(dir × edge2) is the scalar triple product, zero when dir lies in the
            // triangle's plane. The ±0.001 band is absolute, so how close to parallel it rejects
            // scales with the lengths of dir and of the edges.
            float   det     = Vector3.Dot( edge1 , pvec );

            /* if determinant is near zero, ray lies in plane of triangle */
            Vector3 tvec , qvec;
            float   t , u , v;
            // With det positive the barycentric weights are u/det and v/det, so requiring 0 ≤ u ≤
            // det, v ≥ 0 and u + v ≤ det keeps the point inside the triangle, edges included.
            if (det > 0.001) {
                tvec    = Orig - v0;
                u       = Vector3.Dot( tvec , pvec );
                if (u < 0.0 || u > det) return false;

                qvec    = Vector3.Cross( tvec , edge1 );
                v       = Vector3.Dot( dir , qvec );
                if (v < 0.0 || u + v > det) return false;
            }
            else
            if (det < -0.001) {
                // With det negative, dividing by it would reverse every inequality, so the scaled
                // bounds are mirrored: u must lie between det and 0, v at most 0, and u + v at
                // least det.
                tvec    = Orig - v0;
                u       = Vector3.Dot( tvec , pvec );
                if (u > 0.0 || u < det) return false;

                qvec    = Vector3.Cross( tvec , edge1 );
                v       = Vector3.Dot( dir , qvec );
                if (v > 0.0 || u + v < det) return false;
            }
            else  return false; /* ray is parallell to the plane of the triangle */

            // t is found only once a hit is known and is not limited to t ≥ 0, so the point can
            // lie behind Orig. Example: triangle (0,0,0), (1,0,0), (0,1,0), Orig (0.25,0.25,1),
            // dir (0,0,−1): pvec = (1,0,0), det = 1, u = 0.25, qvec = (0,1,−0.25), v = 0.25, t =
            // 1, point (0.25,0.25,0).
            float	inv_det	= 1.0f / det;
            t = Vector3.Dot( edge2 , qvec );
            t *= inv_det;
            resultP = Orig + dir * t;

            return true;
        }

        /// <summary>
        /// Lineとボックスの判定
        /// </summary>
        public static bool Line_Box( ref Vector3 l0 , ref Vector3 l1 , ref Vector3 bMin , ref Vector3 bMax , out Vector3 resultP ) {
            // Outcode clipping against an axis-aligned box. An end inside the box, faces included,
            // is itself returned as the hit point, l0 being checked first.
            ulong outcode1	= calc_outcode( ref bMin , ref bMax , ref l0 );
            if ( outcode1 == 0 ) { resultP = l0; return true; }

            ulong outcode2	= calc_outcode( ref bMin , ref bMax , ref l1 );
            if ( outcode2 == 0 ) { resultP = l1; return true; }

            // A shared outside bit means both ends are beyond the same face, so the segment cannot
            // reach the box.
            if ((outcode1 & outcode2) > 0) { resultP = l0; return false; }

            // Xplane
            if ( ( outcode1 & ( CLIP_LEFT | CLIP_RIGHT ) ) != 0 ) {
                Vector3 vertex	= Vector3.Zero;
                if ( ( outcode1 & CLIP_RIGHT ) != 0 ) {
                    vertex.X	= bMax.X;
                } else {
                    vertex.X	= bMin.X;
                }
                float aa , bb;
                aa		= l1.X - l0.X;
                // Example: box from (−1,−1,−1) to (1,1,1), l0 = (−3,0,0), l1 = (3,0,0). The
                // outcodes LEFT and RIGHT share no bit; vertex.X = −1, aa = 6, bb = 2, Y and Z
                // stay 0, and (−1,0,0) lies on the face, so the result is true.
                bb		= vertex.X - l0.X;
                vertex.Y	= l0.Y + bb * ( l1.Y - l0.Y ) / aa;
                vertex.Z	= l0.Z + bb * ( l1.Z - l0.Z ) / aa;
                resultP		= vertex;

                if (	resultP.Y <= bMax.Y && resultP.Y >= bMin.Y
                        &&	resultP.Z <= bMax.Z && resultP.Z >= bMin.Z
                    ) {
                    return true;
                }
            }

            // Yplane
            if ( ( outcode1 & (  CLIP_TOP | CLIP_BOTTOM) ) != 0 ) {
                Vector3	vertex	= Vector3.Zero;
                if ( ( outcode1 & CLIP_TOP ) != 0 ) {
                    vertex.Y	= bMax.Y;
                } else {
                    vertex.Y	= bMin.Y;
                }
                float aa , bb;
                aa		= l1.Y - l0.Y;
                bb		= vertex.Y - l0.Y;
                vertex.X	= l0.X + bb * ( l1.X - l0.X ) / aa;
                vertex.Z	= l0.Z + bb * ( l1.Z - l0.Z ) / aa;
                resultP		= vertex;

                if (	resultP.X <= bMax.X && resultP.X >= bMin.X
                        &&	resultP.Z <= bMax.Z && resultP.Z >= bMin.Z
                    ) {
                    return true;
                }
            }

            // Zplane
            if ( ( outcode1 & ( CLIP_FRONT | CLIP_BACK ) ) != 0 ) {
                Vector3	vertex	= Vector3.Zero;
                // BACK marks the max side in Z, so the max face is chosen when l0 has BACK set.
                if ( ( outcode1 & CLIP_BACK ) != 0 ) {
                    vertex.Z	= bMax.Z;
                } else {
                    vertex.Z	= bMin.Z;
                }
                float aa , bb;
                aa		= l1.Z - l0.Z;
                bb		= vertex.Z - l0.Z;
                vertex.X	= l0.X + bb * ( l1.X - l0.X ) / aa;
                vertex.Y	= l0.Y + bb * ( l1.Y - l0.Y ) / aa;
                resultP		= vertex;

                if (	resultP.X <= bMax.X && resultP.X >= bMin.X
                        &&	resultP.Y <= bMax.Y && resultP.Y >= bMin.Y
                    ) {
                    return true;
                }
            }
            // None of the tried faces was crossed within the box; l0 is reported with false.
            resultP		= l0;
            return false;
        }
        static ulong calc_outcode( ref Vector3 bbox_min , ref Vector3 bbox_max , ref Vector3 pnt ) {
            // A coordinate equal to a bound counts as inside. The else-if pairs set at most one
            // bit per axis, so a code has at most three bits set.
            ulong outcode	= 0;

            if ( pnt.X > bbox_max.X ) {
                outcode	|= CLIP_RIGHT;
            } else
            if ( pnt.X < bbox_min.X ) {
                outcode	|= CLIP_LEFT;
            }

            if ( pnt.Y > bbox_max.Y ) {
                outcode	|= CLIP_TOP;
            } else
            if ( pnt.Y < bbox_min.Y ) {
                outcode	|= CLIP_BOTTOM;
            }

            if ( pnt.Z > bbox_max.Z ) {
                outcode	|= CLIP_BACK;
            } else
            if ( pnt.Z < bbox_min.Z ) {
                outcode	|= CLIP_FRONT;
            }
            return outcode;
        }

        /// <summary>
        /// シリンダー
        /// </summary>
        public static bool Line_Cylinder( ref Vector3 l0 , ref Vector3 l1 , ref Vector3 c0 , ref Vector3 c1, float cRadius, out Vector3 resultAP, out Vector3 resultBP ) {
            // A finite cylinder from c0 to c1 against a segment, as a chain of early-out tests:
            // the closest points of segment and axis; each segment end whose foot lies within the
            // axis span; then a crossing of either end-cap disc. resultAP is on the segment side
            // and resultBP on the axis side, and every distance check is strict.
            if ( l0 != l1 && c0 != c1 ) {
                // Line_Line is true only when both closest points lie inside their segments; their
                // distance is then compared with the radius.
                if ( Line_Line( ref l0, ref l1, ref c0, ref c1, out resultAP, out resultBP ) && Vector3.Distance(resultAP, resultBP) < cRadius ) {
                    return true;
                }
                // The bool only says l0's foot lies within the axis span; the distance to that
                // foot is measured next.
                if ( Line_Dot( ref c0, ref c1, ref l0, out resultBP ) ) {
                    float dl = Vector3.Distance( resultBP, l0 );
                    if ( dl < cRadius ) {
                        resultAP = l0;
                        Vector3 nearP;
                        // When l1's foot is also within the span and closer than l0's, l1 and its
                        // foot are reported instead; either way the result is true.
                        if ( Line_Dot( ref c0, ref c1, ref l1, out nearP ) ) {
                            float dll = Vector3.Distance( nearP, l1 );
                            if ( dll < dl ) { resultAP = l1; resultBP = nearP; }
                        }
                        return true;
                    }
                }
                if ( Line_Dot( ref c0, ref c1, ref l1, out resultBP ) ) {
                    float dl = Vector3.Distance( resultBP, l1 );
                    if ( dl < cRadius ) {
                        resultAP = l1;
                        return true;
                    }
                }
                // n is the unit axis from c0 to c1. The segment's crossing of the cap plane
                // through c0 counts when it lies within the radius of c0, that is, on the cap
                // disc.
                Vector3 n = c1 - c0;
                n.Normalize();
                if ( Line_Plane( ref l0, ref l1, ref c0, ref n, out resultAP ) && ( Vector3.Distance( resultAP, c0 ) < cRadius ) ) { return true; }

                // Negating the normal does not move a crossing point; it is now the plane through
                // c1 that is tested.
                n = - n;
                if ( Line_Plane( ref l0, ref l1, ref c1, ref n, out resultAP ) && ( Vector3.Distance( resultAP, c1 ) < cRadius ) ) { return true; }
            }
            else if ( l0!= l1 ) {
                // The axis is the single point c0, so the segment is tested against that point:
                // its foot must lie within the segment and be strictly closer than the radius.
                resultBP = c0;
                if ( Line_Dot( ref l0, ref l1, ref c0, out resultAP ) ) {
                    float t = Vector3.Distance( c0 , resultAP );
                    if ( t < cRadius ) { return true; }
                }
            }
            else if ( c0 != c1 ) {
                // The segment is a single point, tested with Dot_Cylinder. When both the segment
                // and the axis are points, no branch runs and the result is false.
                resultAP = l0;
                if ( Dot_Cylinder( ref l0, ref c0, ref c1, cRadius, out resultBP ) ) { return true; }
            }
            // Default outputs for a miss; they overwrite whatever the failed tests wrote.
            resultAP = l0;
            resultBP = c0;
            return false;
        }

        /// <summary>
        /// カプセル
        /// </summary>
        public static bool Line_Capsule( ref Vector3 l0 , ref Vector3 l1 , ref Vector3 c0 , ref Vector3 c1 , float cRadius, out Vector3 resultAP, out Vector3 resultBP ) {
            // A capsule is the cylinder plus a sphere of the same radius at each end, so the
            // segment is tried against the cylinder first and then against each end sphere; an
            // end-sphere hit reports that end's centre as resultBP.
            if ( l0 != l1 && c0 != c1 ) {
                if ( Line_Cylinder( ref l0, ref l1, ref c0, ref c1, cRadius, out resultAP, out resultBP ) ) { return true; }
                Vector3 hitP;
                if ( Line_Sphere( ref l0, ref l1, ref c0, cRadius, out hitP ) ) {
                    resultAP    = hitP;
                    resultBP    = c0;
                    return true;
                }
                if ( Line_Sphere( ref l0, ref l1, ref c1, cRadius, out hitP ) ) {
                    resultAP    = hitP;
                    resultBP    = c1;
                    return true;
                }
            }
            else if ( l0 != l1 ) {
                // The capsule axis is a single point, so the capsule is a sphere at c0; the extra
                // check asks for strictly less than the radius on top of Line_Sphere's ≤.
                resultBP = c0;
                if ( Line_Sphere( ref l0, ref l1, ref c0, cRadius, out resultAP ) ) {
                    float t = Vector3.Distance( c0 , resultAP );
                    if ( t < cRadius ) { return true; }
                }
            }
            else if ( c0 != c1 ) {
                // The segment is a single point, tested against the cylinder and both end spheres
                // by Dot_Capsule.
                resultAP = l0;
                if ( Dot_Capsule( ref l0, ref c0, ref c1, cRadius, out resultBP ) ) { return true; }
            }
            resultAP = l0;
            resultBP = c0;
            return false;
        }

        #region Sphere
        /// <summary>
        /// 球とポリゴン(三角形)の判定をして、ポリゴンの貫通位置Returnします
        /// </summary>
        public static  bool Sphere_Triangle( ref Sphere sphere , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out Vector3 posP ) {
            return Sphere_Triangle( ref sphere.pos , sphere.radius , ref v0 , ref v1 , ref v2 , ref planeNormal , out posP );
        }
        /// <summary>
        /// planeNormal must be unit length and oriented as PlaneNormal gives it for v0, v1, v2,
        /// since Dot_Triangle compares against it. The sphere hits when its centre's projection
        /// onto the plane lies over the triangle within the radius, or when the centre's foot on an
        /// edge lies within that edge's span and within the radius. Boundaries count as hits.
        /// </summary>
        public static bool Sphere_Triangle( ref Vector3 sphereCenter , float sphereRadius , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out Vector3 posP ) {
            // 球と平面の距離を算出
            float distance	= Dot_Plane( ref sphereCenter , ref v0 , ref planeNormal  );

            // 表面位置
            posP	= sphereCenter - planeNormal * distance;

            // 表面位置が多角形の内側にあり半径よりも近ければヒット
            if ( Dot_Triangle( ref posP , ref v0 , ref v1 , ref v2 , ref planeNormal  )
                &&	Math.Abs( distance ) <= sphereRadius
                ) {
                return true;
            }
            // 交差していない場合は、線分との距離を測る
            // V0-V1
            if ( Line_Dot( ref v0 , ref v1 , ref sphereCenter , out posP ) ) {
                // The edges are tried in the order V0-V1, V1-V2, V2-V0, and posP keeps the last
                // foot computed, so a miss reports the foot on the V2-V0 line.
                Vector3 vectorDot	= posP - sphereCenter;	// 球と線分の距離
                distance	= vectorDot.Length();
                if ( distance <= sphereRadius ) {
                    return true;
                }
            }
            // V1-V2
            if ( Line_Dot( ref v1 , ref v2 , ref sphereCenter , out posP ) ) {
                Vector3 vectorDot	= posP - sphereCenter;	// 球と線分の距離
                distance	= vectorDot.Length();
                if ( distance <= sphereRadius ) {
                    return true;
                }
            }
            // V2-V0
            if ( Line_Dot( ref v2 , ref v0 , ref sphereCenter , out posP ) ) {
                distance	= Vector3.Distance( posP, sphereCenter );
                if ( distance <= sphereRadius ) {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// AABB
        /// 平面上の押し出し距離を得る
        /// </summary>
        public static bool AABB_Plane( ref AABB aabb , ref Vector3 planePos , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかどうか
            length	= 0;
            // lengthX, lengthY and lengthZ are half-extents, since corners sit at pos ± length, so
            // s = Σ|length·(axis·n)| is the box's radius along the normal. With half-extents of 1
            // and normal (0,1,0), s = 1.
            float	s	= 0;
            for ( int i = 0 ; i < 3 ; i ++ ) {
                Vector3 v	= Vector3.Zero;
                switch ( i ) {
                    case 0 :
                        v	= Vector3.UnitX;
                        v *= aabb.lengthX;
                        break;
                    case 1 :
                        v	= Vector3.UnitY;
                        v *= aabb.lengthY;
                        break;
                    case 2 :
                        v	= Vector3.UnitZ;
                        v *= aabb.lengthZ;
                        break;
                }
                float	e;
                Vector3.Dot( ref v , ref planeNormal , out e );
                s		+= Math.Abs( e );
            }
            float	t	= 0;
            // t is the signed distance of the box centre from the plane. In front (t > 0) the box
            // needs s − t along the normal to clear the plane; behind or on it, s + |t|. Either
            // way, moving pos by length along a unit normal leaves the centre s in front, so the
            // box rests on the plane.
            Vector3	w	= aabb.pos - planePos;
            Vector3.Dot( ref w , ref planeNormal , out t );
            // Example: plane y = 0, normal (0,1,0), half-extents 1. A centre at y = 0.5 gives
            // length 0.5 and a centre at y = −0.5 gives 1.5; both moves put the bottom face on y =
            // 0.
            if ( t > 0 ) {
                length	= s - Math.Abs(t);
            }
            else {
                length	= s + Math.Abs(t);
            }

            // Overlap needs |t| strictly below s, so a box that only touches the plane is not a
            // hit; length is set either way and is negative for a box fully in front.
            return Math.Abs(t) - s < 0;
        }
        public static bool AABB_Triangle( ref AABB aabb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out float length ) {
            Vector3 planeNormal;
            // Derives the normal from the winding and forwards to the overload that takes it.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                AABB_Triangle( ref aabb , ref v0 , ref v1 , ref v2 , ref planeNormal , out length )
            );
        }
        /// <summary>
        /// 三角形判定
        /// 平面判定DONE
        /// 三角内部 DOT判定
        /// </summary>
        public static bool AABB_Triangle( ref AABB aabb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかを最初に調べる
            bool hitResult	= AABB_Plane( ref aabb , ref v0 , ref planeNormal , out length );
            // The plane test is a quick reject; without overlap with the triangle's plane, no
            // corner test is made.
            if ( ! hitResult ) {
                return false;
            }
            // 押し戻される頂点によって判別する
            AABB aabbTemp	= new AABB( aabb );
            // The copy's pos is moved by length along the normal, then the eight corners the copy
            // returns from GetVertex are tested with Dot_Triangle. That test asks only whether a
            // point lies over the triangle as seen along the normal, not how far it is from the
            // plane; the first such corner gives true.
            aabbTemp.pos	= aabbTemp.pos + planeNormal * length;
            for ( int i = 0 ; i < 8 ; i ++ ) {
                Vector3 v	= aabbTemp.GetVertex( i );
                if ( Dot_Triangle( ref v , ref v0 , ref v1 , ref v2 , ref planeNormal ) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// AABB同士の判定
        /// </summary>
        public static bool AABB_AABB( ref AABB aabbA , ref AABB aabbB ) {
            // Two boxes overlap when, on every axis, their centres are no further apart than the
            // sum of their half-extents; touching counts. Example: centres 3 apart on X with
            // half-extents 1 and 2 give 3 ≤ 3, so they overlap there.
            Vector3 point	= aabbB.pos - aabbA.pos;
            if (   Math.Abs(point.X) <= aabbA.lengthX + aabbB.lengthX
                && Math.Abs(point.Y) <= aabbA.lengthY + aabbB.lengthY
                && Math.Abs(point.Z) <= aabbA.lengthZ + aabbB.lengthZ
            ) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// OBB
        /// 平面上の押し出し距離を得る
        /// </summary>
        public static bool OBB_Plane( ref OBB obb , ref Vector3 planePos , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかどうか
            length	= 0;
            // Same as AABB_Plane, but each half-extent lies along the box's rotated axis, so
            // rotnormalX, rotnormalY and rotnormalZ must be current, as UpdateVertex leaves them.
            float	s	= 0;
            for ( int i = 0 ; i < 3 ; i ++ ) {
                Vector3 v;
                switch ( i ) {
                    case 0 :
                        v	= obb.rotnormalX * obb.lengthX;
                        break;
                    case 1 :
                        v	= obb.rotnormalY * obb.lengthY;
                        break;
                    case 2 :
                        v	= obb.rotnormalZ * obb.lengthZ;
                        break;
                    default :
                        throw (new SystemException());
                }
                float	e;
                Vector3.Dot( ref v , ref planeNormal , out e );
                s		+= Math.Abs( e );
            }
            float	t	= 0;
            Vector3	w	= obb.pos - planePos;
            Vector3.Dot( ref w , ref planeNormal , out t );
            if ( t > 0 ) {
                length	= s - Math.Abs(t);
            }
            else {
                length	= s + Math.Abs(t);
            }

            return Math.Abs(t) - s < 0;
        }

        /// <summary>
        // 三角形判定
        // 平面判定DONE
        // 三角内部 DOT判定
        /// </summary>
        public static bool OBB_Triangle( ref OBB obb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかを最初に調べる
            bool hitResult	= OBB_Plane( ref obb , ref v0 , ref planeNormal , out length );
            // The plane test is a quick reject before any corner is examined.
            if ( ! hitResult ) {
                return false;
            }
            // 押し戻される頂点によって判別する
            OBB obbTemp	= new OBB( obb );
            // The copy's pos is moved by length along the normal, then each corner from GetVertex
            // is tested with Dot_Triangle, which checks only whether the point lies over the
            // triangle along the normal; the first such corner gives true.
            obbTemp.pos	= obbTemp.pos + planeNormal * length;
            for ( int i = 0 ; i < 8 ; i ++ ) {
                Vector3 v	= obbTemp.GetVertex( i );
                if ( Dot_Triangle( ref v , ref v0 , ref v1 , ref v2 , ref planeNormal ) ) {
                    return true;
                }
            }
            return false;
        }
        public static bool OBB_Triangle( ref OBB obb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out float length ) {
            Vector3 planeNormal;
            // Derives the normal from the winding and forwards to the overload that takes it.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                OBB_Triangle( ref obb , ref v0 , ref v1 , ref v2 , ref planeNormal , out length )
            );
        }

        /// <summary>
        /// OBB同士の判定
        /// </summary>
        public static bool OBB_OBB( ref OBB obbA , ref OBB obbB ) {
            // Separating-axis test with fifteen candidate axes: A's three, B's three, and the nine
            // cross products of one axis from each box. For each axis p is the centre distance
            // projected on it and ra, rb are the two boxes' radii on it; p > ra + rb proves a gap
            // and returns false at once. When no axis separates, the boxes overlap, touching
            // included.
            Vector3 point	= obbB.pos - obbA.pos;

            // 結果をAのローカル空間にあるBの位置へ変換する。
            Vector3 rotPoint	= new Vector3( Vector3.Dot( point , obbA.rotnormalX ) , Vector3.Dot( point , obbA.rotnormalY ) , Vector3.Dot( point , obbA.rotnormalZ ) );

            // 座標軸を共有する際、辺の直交ベクトルを算出する
            float	va_vb_X;
            // The nine dots are the rotation from B's frame into A's: the va_vb_ values pair A's X
            // axis with B's X, Y and Z axes, vb_va_ does the same for A's Y axis and vc_va_ for
            // A's Z axis. The tests below use their absolute values as cosine magnitudes.
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalX , out va_vb_X );
            float	va_vb_Y;
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalY , out va_vb_Y );
            float	va_vb_Z;
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalZ , out va_vb_Z );
            float	vb_va_X;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalX , out vb_va_X );
            float	vb_va_Y;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalY , out vb_va_Y );
            float	vb_va_Z;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalZ , out vb_va_Z );
            float	vc_va_X;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalX , out vc_va_X );
            float	vc_va_Y;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalY , out vc_va_Y );
            float	vc_va_Z;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalZ , out vc_va_Z );

            // 5.4

            // A.x ベクトルの場合
            float	ra		= obbA.lengthX;
            // On one of A's own axes, ra is A's half-extent and rb sums B's half-extents weighted
            // by how much each of B's axes lies along it. Example: two unrotated boxes with
            // half-extents 1 and centres 2.5 apart on X give p = 2.5 > 1 + 1, so false here.
            float	rb		=	  obbB.lengthX * Math.Abs( va_vb_X )
                + obbB.lengthY * Math.Abs( va_vb_Y )
                + obbB.lengthZ * Math.Abs( va_vb_Z );
            float	p		= Math.Abs( rotPoint.X );
            if ( p > ra + rb ) return false;

            // B Y
            ra		= obbA.lengthY;
            rb		=	  obbB.lengthX * Math.Abs( vb_va_X )
                + obbB.lengthY * Math.Abs( vb_va_Y )
                + obbB.lengthZ * Math.Abs( vb_va_Z );
            p		= Math.Abs( rotPoint.Y );
            if ( p > ra + rb ) return false;

            // C Z
            ra		= obbA.lengthZ;
            rb		=	  obbB.lengthX * Math.Abs( vc_va_X )
                + obbB.lengthY * Math.Abs( vc_va_Y )
                + obbB.lengthZ * Math.Abs( vc_va_Z );
            p		= Math.Abs( rotPoint.Z );
            if ( p > ra + rb ) return false;

            // a X
            ra		=	  obbA.lengthX * Math.Abs( va_vb_X )
                + obbA.lengthY * Math.Abs( vb_va_X )
                + obbA.lengthZ * Math.Abs( vc_va_X );
            // On B's axes the roles swap: rb is B's half-extent, ra is built from one column of
            // the rotation, and p is rotPoint projected onto that B axis through the same column.
            rb		= obbB.lengthX;
            p		= Math.Abs( rotPoint.X * va_vb_X + rotPoint.Y * vb_va_X + rotPoint.Z * vc_va_X );
            if ( p > ra + rb ) return false;

            // b Y
            ra		=	  obbA.lengthX * Math.Abs( va_vb_Y )
                + obbA.lengthY * Math.Abs( vb_va_Y )
                + obbA.lengthZ * Math.Abs( vc_va_Y );
            rb		= obbB.lengthY;
            p		= Math.Abs( rotPoint.X * va_vb_Y + rotPoint.Y * vb_va_Y + rotPoint.Z * vc_va_Y );
            if ( p > ra + rb ) return false;

            // c Z
            ra		=	  obbA.lengthX * Math.Abs( va_vb_Z )
                + obbA.lengthY * Math.Abs( vb_va_Z )
                + obbA.lengthZ * Math.Abs( vc_va_Z );
            rb		= obbB.lengthZ;
            p		= Math.Abs( rotPoint.X * va_vb_Z + rotPoint.Y * vb_va_Z + rotPoint.Z * vc_va_Z );
            if ( p > ra + rb ) return false;

            // A x B
            ra		=	  obbA.lengthY * Math.Abs( vc_va_X )
                + obbA.lengthZ * Math.Abs( vb_va_X );
            // The nine remaining tests use A's axis crossed with B's axis, A's X axis first,
            // against B's X, Y and Z in turn. For A.X × B.X: ra = lengthY·|A.Z·B.X| +
            // lengthZ·|A.Y·B.X|, rb = B.lengthY·|A.X·B.Z| + B.lengthZ·|A.X·B.Y|, and p =
            // |rotPoint.Z·(A.Y·B.X) − rotPoint.Y·(A.Z·B.X)|, all without forming the cross product
            // itself.
            rb		=	  obbB.lengthY * Math.Abs( va_vb_Z )
                + obbB.lengthZ * Math.Abs( va_vb_Y );
            p		= Math.Abs( rotPoint.Z * vb_va_X - rotPoint.Y * vc_va_X );
            if ( p > ra + rb ) return false;

            // A x C
            ra		=	  obbA.lengthY * Math.Abs( vc_va_Y )
                + obbA.lengthZ * Math.Abs( vb_va_Y );
            rb		=	  obbB.lengthX * Math.Abs( va_vb_Z )
                + obbB.lengthZ * Math.Abs( va_vb_X );
            p		= Math.Abs( rotPoint.Z * vb_va_Y - rotPoint.Y * vc_va_Y );
            if ( p > ra + rb ) return false;

            // A x D
            ra		=	  obbA.lengthY * Math.Abs( vc_va_Z )
                + obbA.lengthZ * Math.Abs( vb_va_Z );
            rb		=	  obbB.lengthX * Math.Abs( va_vb_Y )
                + obbB.lengthY * Math.Abs( va_vb_X );
            p		= Math.Abs( rotPoint.Z * vb_va_Z - rotPoint.Y * vc_va_Z );
            if ( p > ra + rb ) return false;

            // B x A
            ra		=	  obbA.lengthX * Math.Abs( vc_va_X )
                + obbA.lengthZ * Math.Abs( va_vb_X );
            rb		=	  obbB.lengthY * Math.Abs( vb_va_Z )
                + obbB.lengthZ * Math.Abs( vb_va_Y );
            p		= Math.Abs( rotPoint.X * vc_va_X - rotPoint.Z * va_vb_X );
            if ( p > ra + rb ) return false;

            // B x C
            ra		=	  obbA.lengthX * Math.Abs( vc_va_Y )
                + obbA.lengthZ * Math.Abs( va_vb_Y );
            rb		=	  obbB.lengthX * Math.Abs( vb_va_Z )
                + obbB.lengthZ * Math.Abs( vb_va_X );
            p		= Math.Abs( rotPoint.X * vc_va_Y - rotPoint.Z * va_vb_Y );
            if ( p > ra + rb ) return false;

            // B x D
            ra		=	  obbA.lengthX * Math.Abs( vc_va_Z )
                + obbA.lengthZ * Math.Abs( va_vb_Z );
            rb		=	  obbB.lengthX * Math.Abs( vb_va_Y )
                + obbB.lengthY * Math.Abs( vb_va_X );
            p		= Math.Abs( rotPoint.X * vc_va_Z - rotPoint.Z * va_vb_Z );
            if ( p > ra + rb ) return false;

            // C x A
            ra		=	  obbA.lengthX * Math.Abs( vb_va_X )
                + obbA.lengthY * Math.Abs( va_vb_X );
            rb		=	  obbB.lengthY * Math.Abs( vc_va_Z )
                + obbB.lengthZ * Math.Abs( vc_va_Y );
            p		= Math.Abs( rotPoint.Y * va_vb_X - rotPoint.X * vb_va_X );
            if ( p > ra + rb ) return false;

            // C Y
            ra		=	  obbA.lengthX * Math.Abs( vb_va_Y )
                + obbA.lengthY * Math.Abs( va_vb_Y );
            rb		=	  obbB.lengthX * Math.Abs( vc_va_Z )
                + obbB.lengthZ * Math.Abs( vc_va_X );
            p		= Math.Abs( rotPoint.Y * va_vb_Y - rotPoint.X * vb_va_Y );
            if ( p > ra + rb ) return false;

            // C Z
            ra		=	  obbA.lengthX * Math.Abs( vb_va_Z )
                + obbA.lengthY * Math.Abs( va_vb_Z );
            rb		=	  obbB.lengthX * Math.Abs( vc_va_Y )
                + obbB.lengthY * Math.Abs( vc_va_X );
            p		= Math.Abs( rotPoint.Y * va_vb_Z - rotPoint.X * vb_va_Z );
            if ( p > ra + rb ) return false;

            return true;
        }

        /// <summary>
        /// OBB_EX
        /// 平面上の押し出し距離を得る
        /// </summary>
        public static bool OBB_EX_Plane( ref OBB_EX obb , ref Vector3 planePos , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかどうか
            length	= 0;
            // Uses only pos, the half-extents and the rotated axes, so xLeftTopOffset and
            // xRightTopOffset have no effect on this test.
            float	s	= 0;
            for ( int i = 0 ; i < 3 ; i ++ ) {
                Vector3 v;
                switch ( i ) {
                    case 0 :
                        v	= obb.rotnormalX * obb.lengthX;
                        break;
                    case 1 :
                        v	= obb.rotnormalY * obb.lengthY;
                        break;
                    case 2 :
                        v	= obb.rotnormalZ * obb.lengthZ;
                        break;
                    default :
                        throw (new SystemException());
                }
                float	e;
                Vector3.Dot( ref v , ref planeNormal , out e );
                s		+= Math.Abs( e );
            }
            float	t	= 0;
            Vector3	w	= obb.pos - planePos;
            Vector3.Dot( ref w , ref planeNormal , out t );
            if ( t > 0 ) {
                length	= s - Math.Abs(t);
            }
            else {
                length	= s + Math.Abs(t);
            }

            return Math.Abs(t) - s < 0;
        }

        /// <summary>
        /// 三角形判定
        /// 平面判定DONE
        /// 三角内部 DOT判定
        /// </summary>
        public static bool OBB_EX_Triangle( ref OBB_EX obb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out float length ) {
            //平面と矩形が重なっているかを最初に調べる
            bool hitResult	= OBB_EX_Plane( ref obb , ref v0 , ref planeNormal , out length );
            if ( ! hitResult ) {
                return false;
            }
            // 押し戻される頂点によって判別する
            OBB_EX obbTemp	= new OBB_EX( obb );
            // Unlike the plane test, the corners come from GetVertex, whose cached vertices carry
            // the top offsets.
            obbTemp.pos	= obbTemp.pos + planeNormal * length;
            for ( int i = 0 ; i < 8 ; i ++ ) {
                Vector3 v	= obbTemp.GetVertex( i );
                if ( Dot_Triangle( ref v , ref v0 , ref v1 , ref v2 , ref planeNormal ) ) {
                    return true;
                }
            }
            return false;
        }
        public static bool OBB_EX_Triangle( ref OBB_EX obb , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out float length ) {
            Vector3 planeNormal;
            // Derives the normal from the winding and forwards to the overload that takes it.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                OBB_EX_Triangle( ref obb , ref v0 , ref v1 , ref v2 , ref planeNormal , out length )
            );
        }

        /// <summary>
        /// OBB_EX同士の判定
        /// </summary>
        public static bool OBB_EX_OBB_EX( ref OBB_EX obbA , ref OBB_EX obbB ) {
            // The same fifteen-axis test as OBB_OBB; it reads only centres, half-extents and
            // rotated axes, so the top offsets play no part.
            Vector3 point	= obbB.pos - obbA.pos;

            // 結果をAのローカル空間にあるBの位置へ変換する。
            Vector3 rotPoint	= new Vector3( Vector3.Dot( point , obbA.rotnormalX ) , Vector3.Dot( point , obbA.rotnormalY ) , Vector3.Dot( point , obbA.rotnormalZ ) );

            // 座標軸を共有する際、辺の直交ベクトルを算出する
            float	va_vb_X;
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalX , out va_vb_X );
            float	va_vb_Y;
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalY , out va_vb_Y );
            float	va_vb_Z;
            Vector3.Dot( ref obbA.rotnormalX , ref obbB.rotnormalZ , out va_vb_Z );
            float	vb_va_X;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalX , out vb_va_X );
            float	vb_va_Y;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalY , out vb_va_Y );
            float	vb_va_Z;
            Vector3.Dot( ref obbA.rotnormalY , ref obbB.rotnormalZ , out vb_va_Z );
            float	vc_va_X;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalX , out vc_va_X );
            float	vc_va_Y;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalY , out vc_va_Y );
            float	vc_va_Z;
            Vector3.Dot( ref obbA.rotnormalZ , ref obbB.rotnormalZ , out vc_va_Z );

            // 5.4

            // A.x ベクトルの場合
            float	ra		= obbA.lengthX;
            float	rb		=	  obbB.lengthX * Math.Abs( va_vb_X )
                + obbB.lengthY * Math.Abs( va_vb_Y )
                + obbB.lengthZ * Math.Abs( va_vb_Z );
            float	p		= Math.Abs( rotPoint.X );
            if ( p > ra + rb ) return false;

            // B Y
            ra		= obbA.lengthY;
            rb		=	  obbB.lengthX * Math.Abs( vb_va_X )
                + obbB.lengthY * Math.Abs( vb_va_Y )
                + obbB.lengthZ * Math.Abs( vb_va_Z );
            p		= Math.Abs( rotPoint.Y );
            if ( p > ra + rb ) return false;

            // C Z
            ra		= obbA.lengthZ;
            rb		=	  obbB.lengthX * Math.Abs( vc_va_X )
                + obbB.lengthY * Math.Abs( vc_va_Y )
                + obbB.lengthZ * Math.Abs( vc_va_Z );
            p		= Math.Abs( rotPoint.Z );
            if ( p > ra + rb ) return false;

            // a X
            ra		=	  obbA.lengthX * Math.Abs( va_vb_X )
                + obbA.lengthY * Math.Abs( vb_va_X )
                + obbA.lengthZ * Math.Abs( vc_va_X );
            rb		= obbB.lengthX;
            p		= Math.Abs( rotPoint.X * va_vb_X + rotPoint.Y * vb_va_X + rotPoint.Z * vc_va_X );
            if ( p > ra + rb ) return false;

            // b Y
            ra		=	  obbA.lengthX * Math.Abs( va_vb_Y )
                + obbA.lengthY * Math.Abs( vb_va_Y )
                + obbA.lengthZ * Math.Abs( vc_va_Y );
            rb		= obbB.lengthY;
            p		= Math.Abs( rotPoint.X * va_vb_Y + rotPoint.Y * vb_va_Y + rotPoint.Z * vc_va_Y );
            if ( p > ra + rb ) return false;

            // c Z
            ra		=	  obbA.lengthX * Math.Abs( va_vb_Z )
                + obbA.lengthY * Math.Abs( vb_va_Z )
                + obbA.lengthZ * Math.Abs( vc_va_Z );
            rb		= obbB.lengthZ;
            p		= Math.Abs( rotPoint.X * va_vb_Z + rotPoint.Y * vb_va_Z + rotPoint.Z * vc_va_Z );
            if ( p > ra + rb ) return false;

            // A x B
            ra		=	  obbA.lengthY * Math.Abs( vc_va_X )
                + obbA.lengthZ * Math.Abs( vb_va_X );
            rb		=	  obbB.lengthY * Math.Abs( va_vb_Z )
                + obbB.lengthZ * Math.Abs( va_vb_Y );
            p		= Math.Abs( rotPoint.Z * vb_va_X - rotPoint.Y * vc_va_X );
            if ( p > ra + rb ) return false;

            // A x C
            ra		=	  obbA.lengthY * Math.Abs( vc_va_Y )
                + obbA.lengthZ * Math.Abs( vb_va_Y );
            rb		=	  obbB.lengthX * Math.Abs( va_vb_Z )
                + obbB.lengthZ * Math.Abs( va_vb_X );
            p		= Math.Abs( rotPoint.Z * vb_va_Y - rotPoint.Y * vc_va_Y );
            if ( p > ra + rb ) return false;

            // A x D
            ra		=	  obbA.lengthY * Math.Abs( vc_va_Z )
                + obbA.lengthZ * Math.Abs( vb_va_Z );
            rb		=	  obbB.lengthX * Math.Abs( va_vb_Y )
                + obbB.lengthY * Math.Abs( va_vb_X );
            p		= Math.Abs( rotPoint.Z * vb_va_Z - rotPoint.Y * vc_va_Z );
            if ( p > ra + rb ) return false;

            // B x A
            ra		=	  obbA.lengthX * Math.Abs( vc_va_X )
                + obbA.lengthZ * Math.Abs( va_vb_X );
            rb		=	  obbB.lengthY * Math.Abs( vb_va_Z )
                + obbB.lengthZ * Math.Abs( vb_va_Y );
            p		= Math.Abs( rotPoint.X * vc_va_X - rotPoint.Z * va_vb_X );
            if ( p > ra + rb ) return false;

            // B x C
            ra		=	  obbA.lengthX * Math.Abs( vc_va_Y )
                + obbA.lengthZ * Math.Abs( va_vb_Y );
            rb		=	  obbB.lengthX * Math.Abs( vb_va_Z )
                + obbB.lengthZ * Math.Abs( vb_va_X );
            p		= Math.Abs( rotPoint.X * vc_va_Y - rotPoint.Z * va_vb_Y );
            if ( p > ra + rb ) return false;

            // B x D
            ra		=	  obbA.lengthX * Math.Abs( vc_va_Z )
                + obbA.lengthZ * Math.Abs( va_vb_Z );
            rb		=	  obbB.lengthX * Math.Abs( vb_va_Y )
                + obbB.lengthY * Math.Abs( vb_va_X );
            p		= Math.Abs( rotPoint.X * vc_va_Z - rotPoint.Z * va_vb_Z );
            if ( p > ra + rb ) return false;

            // C x A
            ra		=	  obbA.lengthX * Math.Abs( vb_va_X )
                + obbA.lengthY * Math.Abs( va_vb_X );
            rb		=	  obbB.lengthY * Math.Abs( vc_va_Z )
                + obbB.lengthZ * Math.Abs( vc_va_Y );
            p		= Math.Abs( rotPoint.Y * va_vb_X - rotPoint.X * vb_va_X );
            if ( p > ra + rb ) return false;

            // C Y
            ra		=	  obbA.lengthX * Math.Abs( vb_va_Y )
                + obbA.lengthY * Math.Abs( va_vb_Y );
            rb		=	  obbB.lengthX * Math.Abs( vc_va_Z )
                + obbB.lengthZ * Math.Abs( vc_va_X );
            p		= Math.Abs( rotPoint.Y * va_vb_Y - rotPoint.X * vb_va_Y );
            if ( p > ra + rb ) return false;

            // C Z
            ra		=	  obbA.lengthX * Math.Abs( vb_va_Z )
                + obbA.lengthY * Math.Abs( va_vb_Z );
            rb		=	  obbB.lengthX * Math.Abs( vc_va_Y )
                + obbB.lengthY * Math.Abs( vc_va_X );
            p		= Math.Abs( rotPoint.Y * va_vb_Z - rotPoint.X * vb_va_Z );
            if ( p > ra + rb ) return false;

            return true;
        }

        /// <summary>
        /// 三角形↔三角形
        /// </summary>
        public static bool Triangle_Triangle( ref Vector3 V0 , ref Vector3 V1 , ref Vector3 V2 ,
                                              ref Vector3 U0 , ref Vector3 U1 , ref Vector3 U2 ) {
            // 三角形Vの平面
            Vector3 edge1 , edge2;
            // Interval test. Each triangle is first checked against the other's plane; when each
            // straddles or touches the other's plane, each triangle's stretch along the planes'
            // common line is found as an interval, and the two intervals are compared. The normals
            // are not normalised, which is harmless because only signs and ratios of the distances
            // are used.
            Vector3.Subtract( ref V1 , ref V0 , out edge1 );
            Vector3.Subtract( ref V2 , ref V0 , out edge2 );
            Vector3 normalV;
            Vector3.Cross( ref edge1 , ref edge2 , out normalV );
            float planeV;
            Vector3.Dot( ref normalV , ref V0 , out planeV );
            // planeV is the constant d of the plane normalV·x + d = 0 through V0, so each du is a
            // U vertex's signed distance from V's plane, scaled by |normalV|.
            planeV	= - planeV;

            // 三角形Uの頂点とVの平面との符号付き距離
            float du0 , du1 , du2;
            Vector3.Dot( ref normalV , ref U0 , out du0 );
            du0	+= planeV;
            Vector3.Dot( ref normalV , ref U1 , out du1 );
            du1	+= planeV;
            Vector3.Dot( ref normalV , ref U2 , out du2 );
            du2	+= planeV;

            float du0du1	= du0 * du1;
            float du0du2	= du0 * du2;
            // Both products positive means all three U vertices lie strictly on the same side; a
            // vertex on the plane gives a zero product and keeps the test going.
            if ( du0du1 > 0 && du0du2 > 0 ) {
                return false;
            }

            // 三角形Uの平面
            Vector3.Subtract( ref U1 , ref U0 , out edge1 );
            Vector3.Subtract( ref U2 , ref U0 , out edge2 );
            Vector3 normalU;
            Vector3.Cross( ref edge1 , ref edge2 , out normalU );
            float planeU;
            Vector3.Dot( ref normalU , ref U0 , out planeU );
            planeU	= - planeU;

            // 三角形Vの頂点とUの平面との符号付き距離
            float dv0 , dv1 , dv2;
            Vector3.Dot( ref normalU , ref V0 , out dv0 );
            dv0	+= planeU;
            Vector3.Dot( ref normalU , ref V1 , out dv1 );
            dv1	+= planeU;
            Vector3.Dot( ref normalU , ref V2 , out dv2 );
            dv2	+= planeU;

            float dv0dv1	= dv0 * dv1;
            float dv0dv2	= dv0 * dv2;
            if ( dv0dv1 > 0 && dv0dv2 > 0 ) {
                return false;
            }

            // 交線の方向で最も大きい軸を選ぶ
            Vector3 lineDir;
            // lineDir is the direction of the two planes' common line. Instead of projecting onto
            // that line, the vertices are projected onto the world axis where the line's direction
            // is largest, which keeps the order of points along the line and only rescales the
            // intervals. On ties the earlier axis, X before Y before Z, is kept.
            Vector3.Cross( ref normalV , ref normalU , out lineDir );
            float maxAxis	= Math.Abs( lineDir.X );
            short index	= 0;
            float absY	= Math.Abs( lineDir.Y );
            float absZ	= Math.Abs( lineDir.Z );
            if ( absY > maxAxis ) {
                maxAxis	= absY;
                index	= 1;
            }
            if ( absZ > maxAxis ) {
                maxAxis	= absZ;
                index	= 2;
            }

            float vp0 , vp1 , vp2 , up0 , up1 , up2;
            switch ( index ) {
                case 0 :
                    vp0	= V0.X; vp1	= V1.X; vp2	= V2.X;
                    up0	= U0.X; up1	= U1.X; up2	= U2.X;
                    break;
                case 1 :
                    vp0	= V0.Y; vp1	= V1.Y; vp2	= V2.Y;
                    up0	= U0.Y; up1	= U1.Y; up2	= U2.Y;
                    break;
                case 2 :
                    vp0	= V0.Z; vp1	= V1.Z; vp2	= V2.Z;
                    up0	= U0.Z; up1	= U1.Z; up2	= U2.Z;
                    break;
                default :
                    return false;
            }

            // 交線上の区間
            float isectV0 , isectV1 , isectU0 , isectU1;
            // COMPUTE_INTERVALS returns 1 only when all three distances are zero, meaning the
            // triangles share a plane; that case goes to the two-dimensional test.
            if ( COMPUTE_INTERVALS( vp0 , vp1 , vp2 , dv0 , dv1 , dv2 , dv0dv1 , dv0dv2 , out isectV0 , out isectV1 ) == 1 ) {
                return coplanar_tri_tri( ref normalV , ref V0 , ref V1 , ref V2 , ref U0 , ref U1 , ref U2 );
            }
            if ( COMPUTE_INTERVALS( up0 , up1 , up2 , du0 , du1 , du2 , du0du1 , du0du2 , out isectU0 , out isectU1 ) == 1 ) {
                return coplanar_tri_tri( ref normalV , ref V0 , ref V1 , ref V2 , ref U0 , ref U1 , ref U2 );
            }
            // Interval ends may come out in either order, so each pair is sorted before the
            // overlap check; intervals that only touch count as overlapping.
            SORT( ref isectV0 , ref isectV1 );
            SORT( ref isectU0 , ref isectU1 );
            if ( isectV1 < isectU0 || isectU1 < isectV0 ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 三角形↔三角形 辺の交点
        /// </summary>
        public static void Triangle_Triangle_CrossPoint( ref Vector3 V0 , ref Vector3 V1 , ref Vector3 V2 ,
                                                         ref Vector3 U0 , ref Vector3 U1 , ref Vector3 U2 ,
                                                         out Vector3? VP0 , out Vector3? VP1 , out Vector3? VP2 ,
                                                         out Vector3? UP0 , out Vector3? UP1 , out Vector3? UP2 ) {
            // Each of the six outputs stays null unless its edge crosses the other triangle
            // strictly between the edge's corners: VP0, VP1 and VP2 hold crossings of U's edges
            // U0-U1, U1-U2 and U2-U0 with V, and UP0, UP1 and UP2 those of V's edges with U.
            VP0	= VP1	= VP2	= null;
            UP0	= UP1	= UP2	= null;

            // Each edge is a segment to its next corner, tested against the other triangle with
            // that triangle's own normal.
            Vector3 planeNormal , normalU;
            PlaneNormal( ref V0 , ref V1 , ref V2 , out planeNormal );
            PlaneNormal( ref U0 , ref U1 , ref U2 , out normalU );

            Vector3 crossP;
            if ( Line_Triangle( ref U0 , ref U1 , ref V0 , ref V1 , ref V2 , ref planeNormal , out crossP ) ) {
                VP0	= crossP;
            }
            if ( Line_Triangle( ref U1 , ref U2 , ref V0 , ref V1 , ref V2 , ref planeNormal , out crossP ) ) {
                VP1	= crossP;
            }
            if ( Line_Triangle( ref U2 , ref U0 , ref V0 , ref V1 , ref V2 , ref planeNormal , out crossP ) ) {
                VP2	= crossP;
            }
            if ( Line_Triangle( ref V0 , ref V1 , ref U0 , ref U1 , ref U2 , ref normalU , out crossP ) ) {
                UP0	= crossP;
            }
            if ( Line_Triangle( ref V1 , ref V2 , ref U0 , ref U1 , ref U2 , ref normalU , out crossP ) ) {
                UP1	= crossP;
            }
            if ( Line_Triangle( ref V2 , ref V0 , ref U0 , ref U1 , ref U2 , ref normalU , out crossP ) ) {
                UP2	= crossP;
            }
        }

        /// <summary>
        /// Swaps a and b when needed so that a ≤ b afterwards.
        /// </summary>
        private static void SORT( ref float a , ref float b ) {
            if ( a > b ) {
                float temp	= a;
                a	= b;
                b	= temp;
            }
        }

        private static void ISECT( float VV0 , float VV1 , float VV2 , float D0 , float D1 , float D2 , out float isect0 , out float isect1 ) {
            // D0 is the distance of the lone vertex VV0 and D1, D2 those of the other two, with
            // the opposite sign, so D0/(D0 − D1) is the fraction of edge VV0→VV1 at which the
            // distance reaches zero. Example: VV = 0, 2, 4 and D = 1, −1, −1 give isect0 = 0 +
            // 2·1/2 = 1 and isect1 = 0 + 4·1/2 = 2.
            isect0	= VV0 + ( VV1 - VV0 ) * D0 / ( D0 - D1 );
            isect1	= VV0 + ( VV2 - VV0 ) * D0 / ( D0 - D2 );
        }

        /// <summary>
        /// 交線上の区間を求める 同一平面なら1
        /// </summary>
        private static int COMPUTE_INTERVALS( float VV0 , float VV1 , float VV2 , float D0 , float D1 , float D2 , float D0D1 , float D0D2 , out float isect0 , out float isect1 ) {
            // Chooses the vertex alone on its side of the plane and passes it first to ISECT. D0D1
            // > 0 means vertices 0 and 1 share a side, so vertex 2 is alone; D0D2 > 0 makes vertex
            // 1 alone. Otherwise vertex 0 is alone, or some distances are zero and the later
            // branches pick a vertex with a nonzero distance. All three zero means coplanar and
            // returns 1; any computed interval returns −1.
            isect0	= isect1	= 0;
            if ( D0D1 > 0 ) {
                ISECT( VV2 , VV0 , VV1 , D2 , D0 , D1 , out isect0 , out isect1 );
            }
            else if ( D0D2 > 0 ) {
                ISECT( VV1 , VV0 , VV2 , D1 , D0 , D2 , out isect0 , out isect1 );
            }
            else if ( D1 * D2 > 0 || D0 != 0 ) {
                ISECT( VV0 , VV1 , VV2 , D0 , D1 , D2 , out isect0 , out isect1 );
            }
            else if ( D1 != 0 ) {
                ISECT( VV1 , VV0 , VV2 , D1 , D0 , D2 , out isect0 , out isect1 );
            }
            else if ( D2 != 0 ) {
                ISECT( VV2 , VV0 , VV1 , D2 , D0 , D1 , out isect0 , out isect1 );
            }
            else {
                return 1;
            }
            return -1;
        }

        private static int EDGE_EDGE_TEST( float V00 , float V01 , float U00 , float U01 , float U10 , float U11 , float Ax , float Ay ) {
            // Two-dimensional crossing of the edge starting at (V00, V01) with direction (Ax, Ay)
            // against the edge U0-U1. d/f and e/f are the crossing's parameters along the two
            // edges; they are checked against 0..f without dividing, the inequalities being
            // mirrored when f is negative. f = 0, parallel edges, never reports a crossing.
            float bx	= U00 - U10;
            float by	= U01 - U11;
            float cx	= V00 - U00;
            float cy	= V01 - U01;
            float f		= Ay * bx - Ax * by;
            float d		= by * cx - bx * cy;
            if ( ( f > 0 && d >= 0 && d <= f ) || ( f < 0 && d <= 0 && d >= f ) ) {
                float e	= Ax * cy - Ay * cx;
                if ( f > 0 ) {
                    if ( e >= 0 && e <= f ) {
                        return 1;
                    }
                }
                else if ( e <= 0 && e >= f ) {
                    return 1;
                }
            }
            return -1;
        }

        private static int EDGE_AGAINST_TRI_EDGES( float V00 , float V01 , float V10 , float V11 , float U00 , float U01 , float U10 , float U11 , float U20 , float U21 ) {
            // ax, ay is the whole edge V0→V1, tested against each of U's three edges in turn; the
            // first crossing returns 1.
            float ax	= V10 - V00;
            float ay	= V11 - V01;
            if ( EDGE_EDGE_TEST( V00 , V01 , U00 , U01 , U10 , U11 , ax , ay ) == 1 ) {
                return 1;
            }
            if ( EDGE_EDGE_TEST( V00 , V01 , U10 , U11 , U20 , U21 , ax , ay ) == 1 ) {
                return 1;
            }
            if ( EDGE_EDGE_TEST( V00 , V01 , U20 , U21 , U00 , U01 , ax , ay ) == 1 ) {
                return 1;
            }
            return -1;
        }

        private static int POINT_IN_TRI( float V00 , float V01 , float U00 , float U01 , float U10 , float U11 , float U20 , float U21 ) {
            // Builds the line equation a·x + b·y + c = 0 of each of U's edges and evaluates it at
            // the point. The point is inside when all three values share a strict sign, which
            // works for either winding; a point on an edge gives zero there and counts as outside.
            float a		= U11 - U01;
            float b		= -( U10 - U00 );
            float c		= -a * U00 - b * U01;
            float d0	= a * V00 + b * V01 + c;

            a	= U21 - U11;
            b	= -( U20 - U10 );
            c	= -a * U10 - b * U11;
            float d1	= a * V00 + b * V01 + c;

            a	= U01 - U21;
            b	= -( U00 - U20 );
            c	= -a * U20 - b * U21;
            float d2	= a * V00 + b * V01 + c;

            if ( d0 * d1 > 0 && d0 * d2 > 0 ) {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// 同一平面上の三角形同士の判定
        /// </summary>
        private static bool coplanar_tri_tri( ref Vector3 N , ref Vector3 V0 , ref Vector3 V1 , ref Vector3 V2 , ref Vector3 U0 , ref Vector3 U1 , ref Vector3 U2 ) {
            // Drops the coordinate where the normal is largest, so the projected triangles keep
            // the most area and do not collapse into lines. If no edges cross, the triangles
            // overlap only when one contains the other, and then every vertex of the inner one
            // lies in the outer one, so testing one vertex each way is enough.
            Vector3 absN;
            absN.X	= Math.Abs( N.X );
            absN.Y	= Math.Abs( N.Y );
            absN.Z	= Math.Abs( N.Z );

            // 面積が最大になる平面に投影
            Vector2 pv0 , pv1 , pv2 , pu0 , pu1 , pu2;
            if ( absN.X > absN.Y ) {
                if ( absN.X > absN.Z ) {
                    pv0	= new Vector2( V0.Y , V0.Z );
                    pv1	= new Vector2( V1.Y , V1.Z );
                    pv2	= new Vector2( V2.Y , V2.Z );
                    pu0	= new Vector2( U0.Y , U0.Z );
                    pu1	= new Vector2( U1.Y , U1.Z );
                    pu2	= new Vector2( U2.Y , U2.Z );
                }
                else {
                    pv0	= new Vector2( V0.X , V0.Y );
                    pv1	= new Vector2( V1.X , V1.Y );
                    pv2	= new Vector2( V2.X , V2.Y );
                    pu0	= new Vector2( U0.X , U0.Y );
                    pu1	= new Vector2( U1.X , U1.Y );
                    pu2	= new Vector2( U2.X , U2.Y );
                }
            }
            else if ( absN.Z > absN.Y ) {
                pv0	= new Vector2( V0.X , V0.Y );
                pv1	= new Vector2( V1.X , V1.Y );
                pv2	= new Vector2( V2.X , V2.Y );
                pu0	= new Vector2( U0.X , U0.Y );
                pu1	= new Vector2( U1.X , U1.Y );
                pu2	= new Vector2( U2.X , U2.Y );
            }
            else {
                pv0	= new Vector2( V0.X , V0.Z );
                pv1	= new Vector2( V1.X , V1.Z );
                pv2	= new Vector2( V2.X , V2.Z );
                pu0	= new Vector2( U0.X , U0.Z );
                pu1	= new Vector2( U1.X , U1.Z );
                pu2	= new Vector2( U2.X , U2.Z );
            }

            // 辺同士の判定
            if ( EDGE_AGAINST_TRI_EDGES( pv0.X , pv0.Y , pv1.X , pv1.Y , pu0.X , pu0.Y , pu1.X , pu1.Y , pu2.X , pu2.Y ) == 1 ) {
                return true;
            }
            if ( EDGE_AGAINST_TRI_EDGES( pv1.X , pv1.Y , pv2.X , pv2.Y , pu0.X , pu0.Y , pu1.X , pu1.Y , pu2.X , pu2.Y ) == 1 ) {
                return true;
            }
            if ( EDGE_AGAINST_TRI_EDGES( pv2.X , pv2.Y , pv0.X , pv0.Y , pu0.X , pu0.Y , pu1.X , pu1.Y , pu2.X , pu2.Y ) == 1 ) {
                return true;
            }
            // 一方が他方に含まれるか
            if ( POINT_IN_TRI( pv0.X , pv0.Y , pu0.X , pu0.Y , pu1.X , pu1.Y , pu2.X , pu2.Y ) == 1 ) {
                return true;
            }
            if ( POINT_IN_TRI( pu0.X , pu0.Y , pv0.X , pv0.Y , pv1.X , pv1.Y , pv2.X , pv2.Y ) == 1 ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 三角形↔シリンダー
        /// </summary>
        public static bool Triangle_Cylinder( ref Vector3 V0 , ref Vector3 V1 , ref Vector3 V2 , ref Cylinder cylinder ) {
            // Works in a frame centred on the middle of the axis with Z along the axis, where the
            // cylinder is |z| ≤ half and x² + y² ≤ radius². The triangle is clipped to the slab
            // between the two caps, and the clipped polygon, with up to five corners, is projected
            // along the axis and tested against the disc of the radius.
            Vector3 axis	= cylinder.posB - cylinder.posA;
            axis.Normalize();
            Vector3 origin	= ( cylinder.posA + cylinder.posB ) * 0.5f;
            float height	= Vector3.Distance( cylinder.posB , cylinder.posA );
            Vector3 basisU , basisV;
            // basisU, basisV and the unit axis are orthonormal, so dotting each vertex's offset
            // from origin with them gives its local coordinates.
            GenerateComplementBasis( out basisU , out basisV , ref axis );

            // シリンダー座標系へ変換
            Vector3 local0 , local1 , local2;
            Vector3 diff0	= V0 - origin;
            local0.X	= Vector3.Dot( basisU , diff0 );
            local0.Y	= Vector3.Dot( basisV , diff0 );
            local0.Z	= Vector3.Dot( axis , diff0 );
            Vector3 diff1	= V1 - origin;
            local1.X	= Vector3.Dot( basisU , diff1 );
            local1.Y	= Vector3.Dot( basisV , diff1 );
            local1.Z	= Vector3.Dot( axis , diff1 );
            Vector3 diff2	= V2 - origin;
            local2.X	= Vector3.Dot( basisU , diff2 );
            local2.Y	= Vector3.Dot( basisV , diff2 );
            local2.Z	= Vector3.Dot( axis , diff2 );

            // 高さの昇順に並べる
            int i0 , i1 , i2;
            // Picks indexes so that heights ascend, h0 ≤ h1 ≤ h2; every clipping case below relies
            // on this order.
            if ( local0.Z < local1.Z ) {
                if ( local2.Z < local0.Z ) {
                    i0	= 2; i1	= 0; i2	= 1;
                }
                else if ( local2.Z < local1.Z ) {
                    i0	= 0; i1	= 2; i2	= 1;
                }
                else {
                    i0	= 0; i1	= 1; i2	= 2;
                }
            }
            else {
                if ( local2.Z < local1.Z ) {
                    i0	= 2; i1	= 1; i2	= 0;
                }
                else if ( local2.Z < local0.Z ) {
                    i0	= 1; i1	= 2; i2	= 0;
                }
                else {
                    i0	= 1; i1	= 0; i2	= 2;
                }
            }

            Vector3 sorted0 , sorted1 , sorted2;
            switch ( i0 ) {
                case 0 : sorted0	= local0; break;
                case 1 : sorted0	= local1; break;
                case 2 : sorted0	= local2; break;
                default : throw( new SystemException() );
            }
            switch ( i1 ) {
                case 0 : sorted1	= local0; break;
                case 1 : sorted1	= local1; break;
                case 2 : sorted1	= local2; break;
                default : throw( new SystemException() );
            }
            switch ( i2 ) {
                case 0 : sorted2	= local0; break;
                case 1 : sorted2	= local1; break;
                case 2 : sorted2	= local2; break;
                default : throw( new SystemException() );
            }

            // q0, q1 and q2 are the sorted corners projected along the axis onto the disc's plane,
            // and h0, h1 and h2 their heights.
            Vector2 q0	= new Vector2( sorted0.X , sorted0.Y );
            Vector2 q1	= new Vector2( sorted1.X , sorted1.Y );
            Vector2 q2	= new Vector2( sorted2.X , sorted2.Y );
            float h0	= sorted0.Z;
            float h1	= sorted1.Z;
            float h2	= sorted2.Z;

            float half	= 0.5f * height;
            // Entirely above the top cap or below the bottom cap: no overlap. Heights exactly at
            // ±half still go on, as touching.
            if ( h2 < - half || h0 > half ) {
                return false;
            }
            // Entirely within the slab, so the whole projected triangle is tested against the
            // disc.
            if ( - half <= h0 && h2 <= half ) {
                return DiskOverlapsPolygon3( ref q0 , ref q1 , ref q2 , ref cylinder );
            }

            float t , numMin , numMax , inv1 , inv2;
            Vector2 p0 , p1 , p2 , p3 , p4;
            // The lowest corner is below the bottom cap. Each crossing edge is cut at a cap height
            // with t = (cap − h_start)/(h_end − h_start); in every case below the edge cut spans
            // strictly different heights, so no divisor is zero.
            if ( h0 < - half ) {
                if ( h2 > half ) {
                    // The triangle spans both caps and q1 is at or above the top, so the slab
                    // meets only edges q0q1 and q0q2, cut at both heights into a quad.
                    if ( h1 >= half ) {
                        numMin	= - half - h0;
                        numMax	= half - h0;
                        inv1	= 1f / ( h1 - h0 );
                        inv2	= 1f / ( h2 - h0 );
                        t	= numMin * inv2;
                        p0	= q0 + t * ( q2 - q0 );
                        t	= numMin * inv1;
                        p1	= q0 + t * ( q1 - q0 );
                        t	= numMax * inv1;
                        p2	= q0 + t * ( q1 - q0 );
                        t	= numMax * inv2;
                        p3	= q0 + t * ( q2 - q0 );
                        // Example: h0 = −2, h1 = 2, h2 = 3, half = 1: numMin = 1, numMax = 3, inv1
                        // = 1/4, inv2 = 1/5, so p0 is at t = 0.2 on q0q2, p1 at 0.25 on q0q1, p2
                        // at 0.75 on q0q1 and p3 at 0.6 on q0q2.
                        return DiskOverlapsPolygon4( ref p0 , ref p1 , ref p2 , ref p3 , ref cylinder );
                    }
                    // q1 is at or below the bottom cap, so the slab meets edges q2q1 and q2q0
                    // instead.
                    if ( h1 <= - half ) {
                        numMin	= - half - h2;
                        numMax	= half - h2;
                        inv1	= 1f / ( h1 - h2 );
                        inv2	= 1f / ( h0 - h2 );
                        t	= numMin * inv2;
                        p0	= q2 + t * ( q0 - q2 );
                        t	= numMin * inv1;
                        p1	= q2 + t * ( q1 - q2 );
                        t	= numMax * inv1;
                        p2	= q2 + t * ( q1 - q2 );
                        t	= numMax * inv2;
                        p3	= q2 + t * ( q0 - q2 );
                        return DiskOverlapsPolygon4( ref p0 , ref p1 , ref p2 , ref p3 , ref cylinder );
                    }
                    // q1 lies strictly between the caps, so the slab part is a pentagon with q1 as
                    // one of its corners.
                    numMin	= - half - h0;
                    numMax	= half - h0;
                    inv1	= 1f / ( h1 - h0 );
                    inv2	= 1f / ( h2 - h0 );
                    t	= numMin * inv2;
                    p0	= q0 + t * ( q2 - q0 );
                    t	= numMin * inv1;
                    p1	= q0 + t * ( q1 - q0 );
                    t	= ( half - h1 ) / ( h2 - h1 );
                    p2	= q1;
                    p3	= q1 + t * ( q2 - q1 );
                    t	= numMax * inv2;
                    p4	= q0 + t * ( q2 - q0 );
                    return DiskOverlapsPolygon5( ref p0 , ref p1 , ref p2 , ref p3 , ref p4 , ref cylinder );
                }
                // The top corner is inside the slab, so only the bottom cap cuts: a triangle
                // around q2 when q1 is below it, otherwise a quad keeping q1 and q2.
                if ( h2 > - half ) {
                    if ( h1 <= - half ) {
                        numMin	= - half - h2;
                        inv1	= 1f / ( h1 - h2 );
                        inv2	= 1f / ( h0 - h2 );
                        t	= numMin * inv1;
                        p0	= q2 + t * ( q1 - q2 );
                        t	= numMin * inv2;
                        p1	= q2 + t * ( q0 - q2 );
                        p2	= q2;
                        return DiskOverlapsPolygon3( ref p0 , ref p1 , ref p2 , ref cylinder );
                    }
                    numMin	= - half - h0;
                    inv1	= 1f / ( h2 - h0 );
                    inv2	= 1f / ( h1 - h0 );
                    t	= numMin * inv1;
                    p0	= q0 + t * ( q2 - q0 );
                    t	= numMin * inv2;
                    p1	= q0 + t * ( q1 - q0 );
                    p2	= q1;
                    p3	= q2;
                    return DiskOverlapsPolygon4( ref p0 , ref p1 , ref p2 , ref p3 , ref cylinder );
                }
                // h2 equals −half here, so only q2 touches the bottom cap, or the edge q2q1 when
                // h1 equals −half too.
                if ( h1 < - half ) {
                    return DiskOverlapsPoint( ref q2 , ref cylinder );
                }
                return DiskOverlapsSegment( ref q2 , ref q1 , ref cylinder );
            }
            // The lowest corner is within the slab and h2 lies above the top, so only the top cap
            // cuts.
            if ( h0 < half ) {
                if ( h1 >= half ) {
                    numMin	= half - h0;
                    inv1	= 1f / ( h2 - h0 );
                    inv2	= 1f / ( h1 - h0 );
                    t	= numMin * inv1;
                    p0	= q0 + t * ( q2 - q0 );
                    t	= numMin * inv2;
                    p1	= q0 + t * ( q1 - q0 );
                    p2	= q0;
                    return DiskOverlapsPolygon3( ref p0 , ref p1 , ref p2 , ref cylinder );
                }
                numMin	= half - h2;
                inv1	= 1f / ( h1 - h2 );
                inv2	= 1f / ( h0 - h2 );
                t	= numMin * inv1;
                p0	= q2 + t * ( q1 - q2 );
                t	= numMin * inv2;
                p1	= q2 + t * ( q0 - q2 );
                p2	= q0;
                p3	= q1;
                return DiskOverlapsPolygon4( ref p0 , ref p1 , ref p2 , ref p3 , ref cylinder );
            }
            // h0 equals half here, so the triangle touches the top cap at q0, or along q0q1 when
            // h1 equals half too.
            if ( h1 > half ) {
                return DiskOverlapsPoint( ref q0 , ref cylinder );
            }
            return DiskOverlapsSegment( ref q0 , ref q1 , ref cylinder );
        }

        /// <summary>
        /// wに直交する2軸を作成
        /// </summary>
        private static void GenerateComplementBasis( out Vector3 u , out Vector3 v , ref Vector3 w ) {
            // Builds u perpendicular to w by zeroing the one of w.X, w.Y that is smaller in
            // magnitude, so u is unit length whatever w's length; v = w × u then completes the
            // basis and is unit when w is. For a unit w the squared length under the root is at
            // least 1/2. Example: w = (0,0,1) gives u = (−1,0,0) and v = (0,−1,0).
            float invLength;
            if ( Math.Abs( w.X ) >= Math.Abs( w.Y ) ) {
                invLength	= (float) ( 1.0 / Math.Sqrt( w.X * w.X + w.Z * w.Z ) );
                u	= new Vector3( - w.Z * invLength , 0 , w.X * invLength );
                v	= new Vector3( w.Y * u.Z , w.Z * u.X - w.X * u.Z , - w.Y * u.X );
                return;
            }
            invLength	= (float) ( 1.0 / Math.Sqrt( w.Y * w.Y + w.Z * w.Z ) );
            u	= new Vector3( 0 , w.Z * invLength , - w.Y * invLength );
            v	= new Vector3( w.Y * u.Z - w.Z * u.Y , - w.X * u.Z , w.X * u.Y );
        }

        private static bool DiskOverlapsPoint( ref Vector2 Q , ref Cylinder cylinder ) {
            // The disc is centred on the local origin, so a projected point overlaps when its
            // squared distance from the origin is within the squared radius.
            return Q.X * Q.X + Q.Y * Q.Y <= cylinder.radius * cylinder.radius;
        }

        private static bool DiskOverlapsSegment( ref Vector2 Q0 , ref Vector2 Q1 , ref Cylinder cylinder ) {
            // Finds the point of Q0-Q1 nearest the origin. With dir = Q0 − Q1, Q0·dir / |dir|² is
            // the parameter of the origin's foot measured from Q0 toward Q1: at or below zero Q0
            // is nearest, at or above one Q1 is. Otherwise dir × Q0 equals |dir| times the
            // distance from the line, compared squared. Example: Q0 = (−2,1), Q1 = (2,1), radius
            // 1: dot = 8, sqrLength = 16, cross = −4, and 16 ≤ 16 gives true.
            float sqrRadius	= cylinder.radius * cylinder.radius;
            Vector2 dir	= Q0 - Q1;
            float dot	= Vector2.Dot( Q0 , dir );
            if ( dot <= 0 ) {
                return Vector2.Dot( Q0 , Q0 ) <= sqrRadius;
            }
            float sqrLength	= Vector2.Dot( dir , dir );
            if ( dot >= sqrLength ) {
                return Vector2.Dot( Q1 , Q1 ) <= sqrRadius;
            }
            dot	= dir.X * Q0.Y - dir.Y * Q0.X;
            return dot * dot <= sqrLength * sqrRadius;
        }

        /// <summary>
        /// The first loop counts the signs of the cross product pA×(pA - pB), the side of each edge
        /// the origin lies on. When all of them agree (or are zero), the origin is inside and the
        /// method returns true at once without checking the edges against the radius.
        /// </summary>
        private static bool DiskOverlapsPolygon3( ref Vector2 Q0 , ref Vector2 Q1 , ref Vector2 Q2 , ref Cylinder cylinder ) {
            int positive	= 0;
            int negative	= 0;
            for ( int i0 = 2 , i1 = 0 ; i1 < 3 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : Q2;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : Q2;
                float dot	= pA.X * ( pA.Y - pB.Y ) - pA.Y * ( pA.X - pB.X );
                if ( dot > 0 ) {
                    positive ++;
                }
                else if ( dot < 0 ) {
                    negative ++;
                }
            }
            if ( positive == 0 || negative == 0 ) {
                return true;
            }
            // The origin is outside the polygon, so the disc can still overlap through an edge;
            // each edge is tested for a point within the radius.
            for ( int i0 = 2 , i1 = 0 ; i1 < 3 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : Q2;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : Q2;
                if ( DiskOverlapsSegment( ref pA , ref pB , ref cylinder ) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same test as DiskOverlapsPolygon3 for a quad; the sign count means containment only
        /// when the corners run in order around a convex polygon, as the clipped triangles in
        /// Triangle_Cylinder do.
        /// </summary>
        private static bool DiskOverlapsPolygon4( ref Vector2 Q0 , ref Vector2 Q1 , ref Vector2 Q2 , ref Vector2 Q3 , ref Cylinder cylinder ) {
            int positive	= 0;
            int negative	= 0;
            for ( int i0 = 3 , i1 = 0 ; i1 < 4 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : ( i0 == 2 ) ? Q2 : Q3;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : ( i1 == 2 ) ? Q2 : Q3;
                float dot	= pA.X * ( pA.Y - pB.Y ) - pA.Y * ( pA.X - pB.X );
                if ( dot > 0 ) {
                    positive ++;
                }
                else if ( dot < 0 ) {
                    negative ++;
                }
            }
            if ( positive == 0 || negative == 0 ) {
                return true;
            }
            for ( int i0 = 3 , i1 = 0 ; i1 < 4 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : ( i0 == 2 ) ? Q2 : Q3;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : ( i1 == 2 ) ? Q2 : Q3;
                if ( DiskOverlapsSegment( ref pA , ref pB , ref cylinder ) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The same test for the pentagon Triangle_Cylinder produces when the triangle spans both
        /// caps with its middle corner between them.
        /// </summary>
        private static bool DiskOverlapsPolygon5( ref Vector2 Q0 , ref Vector2 Q1 , ref Vector2 Q2 , ref Vector2 Q3 , ref Vector2 Q4 , ref Cylinder cylinder ) {
            int positive	= 0;
            int negative	= 0;
            for ( int i0 = 4 , i1 = 0 ; i1 < 5 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : ( i0 == 2 ) ? Q2 : ( i0 == 3 ) ? Q3 : Q4;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : ( i1 == 2 ) ? Q2 : ( i1 == 3 ) ? Q3 : Q4;
                float dot	= pA.X * ( pA.Y - pB.Y ) - pA.Y * ( pA.X - pB.X );
                if ( dot > 0 ) {
                    positive ++;
                }
                else if ( dot < 0 ) {
                    negative ++;
                }
            }
            if ( positive == 0 || negative == 0 ) {
                return true;
            }
            for ( int i0 = 4 , i1 = 0 ; i1 < 5 ; i0 = i1 ++ ) {
                Vector2 pA	= ( i0 == 0 ) ? Q0 : ( i0 == 1 ) ? Q1 : ( i0 == 2 ) ? Q2 : ( i0 == 3 ) ? Q3 : Q4;
                Vector2 pB	= ( i1 == 0 ) ? Q0 : ( i1 == 1 ) ? Q1 : ( i1 == 2 ) ? Q2 : ( i1 == 3 ) ? Q3 : Q4;
                if ( DiskOverlapsSegment( ref pA , ref pB , ref cylinder ) ) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 平面(法線)とDotの判定
        /// </summary>
        public static float Dot_Plane( Vector3 pos , Vector3 planePos , Vector3 planeNormal ) {
            return Dot_Plane( ref pos, ref planePos, ref planeNormal );
        }
        public static float Dot_Plane( ref Vector3 pos , ref Vector3 planePos , ref Vector3 planeNormal ) {
            // Returns (pos − planePos)·planeNormal: the signed distance for a unit normal,
            // positive on the side the normal points to, and that distance scaled by the normal's
            // length otherwise.
            Vector3 distance;
            Vector3.Subtract( ref pos , ref planePos , out distance );
            float	dot;
            Vector3.Dot( ref distance , ref planeNormal , out dot );
            return dot;
        }

        /// <summary>
        /// ポリゴン(三角形)とDotの判定
        /// </summary>
        public static bool Dot_Triangle( ref Vector3 pos , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal ) {
            float	dot;
            Vector3	planeNormalTemp;
            // For each edge, builds the normal of the small triangle formed by pos and that edge,
            // keeping the triangle's order; it points the same way as planeNormal only when pos is
            // on the inner side of that edge. With no negative dot, pos lies over the triangle as
            // seen along the normal; its distance from the plane is not checked. planeNormal must
            // match PlaneNormal's orientation for v0, v1, v2.
            PlaneNormal( ref pos , ref v1 , ref v2 , out planeNormalTemp );
            Vector3.Dot( ref planeNormalTemp , ref planeNormal , out dot );
            if ( dot < 0 ) {
                return false;
            }
            PlaneNormal( ref pos , ref v0 , ref v1 , out planeNormalTemp );
            Vector3.Dot( ref planeNormalTemp , ref planeNormal , out dot );
            if ( dot < 0 ) {
                return false;
            }
            PlaneNormal( ref pos , ref v2 , ref v0 , out planeNormalTemp );
            Vector3.Dot( ref planeNormalTemp , ref planeNormal , out dot );
            if ( dot < 0 ) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 三角形判定初期値重力レイ作成
        /// </summary>
        public static bool Dot_Triangle( ref Vector3 pos , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 ) {
            Vector3 planeNormal;
            // Derives the normal from the winding and forwards to the overload that takes it.
            PlaneNormal( ref v0 , ref v1 , ref v2 , out planeNormal );

            return (
                Dot_Triangle( ref pos , ref v0 , ref v1 , ref v2 , ref planeNormal )
            );
        }

        /// <summary>
        /// 線分Dot_シリンダー
        /// </summary>
        public static bool Dot_Cylinder(
            ref Vector3 d0 , ref Vector3 c0 , ref Vector3 c1 , float cRadius, out Vector3 resultP ) {
            // The point hits when its foot lies within the axis span and it is strictly closer
            // than the radius; resultP is the foot on the axis line, even on a miss.
            if ( Line_Dot( ref c0, ref c1, ref d0, out resultP ) ) {
                float t = Vector3.Distance( d0 , resultP );
                if ( t < cRadius ) { return true; }
            }
            return false;
        }

        /// <summary>
        /// 線分Dot_カプセル
        /// </summary>
        public static bool Dot_Capsule(
            ref Vector3 d0 , ref Vector3 c0 , ref Vector3 c1 , float cRadius, out Vector3 resultP ) {
            // Cylinder first, then each end sphere, which reports its centre as resultP; a miss
            // reports d0 itself.
            if ( Dot_Cylinder( ref d0 , ref c0 , ref c1 , cRadius, out resultP ) )
            { return true; }
            if ( Dot_Sphere( ref d0 , ref c0 , cRadius ) )
            { resultP = c0; return true; }
            if ( Dot_Sphere( ref d0 , ref c1 , cRadius ) )
            { resultP = c1; return true; }
            resultP = d0;
            return false;
        }

        /// <summary>
        /// 線分Dot_球
        /// </summary>
        public static bool Dot_Sphere(
            ref Vector3 d0 , ref Vector3 s0 , float sRadius ) {
            // Strict comparison, so a point exactly on the surface is outside.
            float	t = Vector3.Distance( d0 , s0 );
            return t < sRadius;
        }

        /// <summary>
        /// カプセル↔カプセル
        /// </summary>
        public static bool Capsule_Capsule(
            ref Capsule a , ref Capsule b ,
            out Vector3 aP , out Vector3 bP ) {
            // Unpacks both capsules' fields and forwards them by ref.
            return Capsule_Capsule(
                ref a.posA, ref a.posB, a.radius, 
                ref b.posA, ref b.posB, b.radius, 
                out aP , out bP );
        }
        public static bool Capsule_Capsule(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleARadius,
            ref Vector3 capsulePosBA, ref Vector3 capsulePosBB, float capsuleBRadius,
            out Vector3 aP , out Vector3 bP ) {
            // Two capsules touch when the distance between their axes is at most the sum of the
            // radii. The shortest distance between two segments is reached at interior points of
            // both, found by Line_Line, or at an end of one, whose nearest point on the other
            // segment is its foot when that foot lies within the span and otherwise an end of the
            // other. The tests below cover these cases, each against sqr = (rA + rB)².
            if ( capsulePosAA != capsulePosAB && capsulePosBA != capsulePosBB ) {
                float sqr = (float) Math.Pow( capsuleARadius + capsuleBRadius , 2 );
                // Example: axes (0,0,0)-(4,0,0) and (2,1,−1)-(2,1,1) with radii 0.5 each:
                // Line_Line gives (2,0,0) and (2,1,0), whose squared distance 1 ≤ 1, so the
                // capsules touch.
                if ( Line_Line( ref capsulePosAA , ref capsulePosAB , ref capsulePosBA , ref capsulePosBB , out aP , out bP ) ) {
                    Vector3 p = bP - aP;
                    if ( p.LengthSquared() <= sqr ) { return true; }
                }
                Vector3 pp;
                // Each end-foot test writes aP and bP before checking the distance, so a later
                // failed test leaves its own points behind.
                if ( Line_Dot( ref capsulePosAA , ref capsulePosAB , ref capsulePosBA , out aP ) ) {
                    bP	 = capsulePosBA;
                    pp	 = capsulePosBA - aP;
                    if ( pp.LengthSquared() <= sqr ) { return true; }
                }
                Vector3 pb;
                if ( Line_Dot( ref capsulePosAA , ref capsulePosAB , ref capsulePosBB , out aP ) ) {
                    bP	 = capsulePosBB;
                    pb	 = capsulePosBB - aP;
                    if ( pb.LengthSquared() <= sqr ) { return true; }
                }
                Vector3 pc;
                if ( Line_Dot( ref capsulePosBA , ref capsulePosBB , ref capsulePosAA , out bP ) ) {
                    aP	 = capsulePosAA;
                    pc	 = capsulePosAA - bP;
                    if ( pc.LengthSquared() <= sqr ) { return true; }
                }
                Vector3 pd;
                if ( Line_Dot( ref capsulePosBA , ref capsulePosBB , ref capsulePosAB , out bP ) ) {
                    aP	 = capsulePosAB;
                    pd	 = capsulePosAB - bP;
                    if ( pd.LengthSquared() <= sqr ) { return true; }
                }
                // End-to-end pairs cover the remaining case where the nearest points are ends of
                // both axes, such as parallel axes placed end to end.
                Vector3 pe	= capsulePosBA - capsulePosAA;
                if ( pe.LengthSquared() <= sqr ) {
                    aP		= capsulePosAA;
                    bP		= capsulePosBA;
                    return true;
                }
                Vector3 pf	= capsulePosBA - capsulePosAB;
                if ( pf.LengthSquared() <= sqr ) {
                    aP		= capsulePosAB;
                    bP		= capsulePosBA;
                    return true;
                }
                Vector3 pg	= capsulePosBB - capsulePosAA;
                if ( pg.LengthSquared() <= sqr ) {
                    aP		= capsulePosAA;
                    bP		= capsulePosBB;
                    return true;
                }
                Vector3 ph	= capsulePosBB - capsulePosAB;
                if ( ph.LengthSquared() <= sqr ) {
                    aP		= capsulePosAB;
                    bP		= capsulePosBB;
                    return true;
                }
            }
            else if ( capsulePosAA != capsulePosAB ) {
                // Capsule B's axis is a single point, so B is a sphere of radius rB at BA; the
                // next branch is the mirror case for A.
                bP		= capsulePosBA;
                if ( Capsule_Sphere( ref capsulePosAA, ref capsulePosAB, capsuleARadius, ref capsulePosBA , capsuleBRadius, out aP ) ) { return true; }
            }
            else if ( capsulePosBA != capsulePosBB ) {
                aP		= capsulePosAA;
                if ( Capsule_Sphere( ref capsulePosBA, ref capsulePosBB, capsuleBRadius, ref capsulePosAA , capsuleARadius, out bP ) ) { return true; }
            }
            // Reached on every miss, including when both axes are single points, a case no test
            // examines.
            aP		= capsulePosAA;
            bP		= capsulePosBA;

            return false;
        }

        /// <summary>
        /// カプセル↔線分
        /// </summary>
        public static bool Capsule_Line(
            ref Capsule a , ref Vector3 b1 , ref Vector3 b2 , out Vector3 aP , out Vector3 bP ) {
            return Capsule_Line( ref a.posA , ref a.posB , a.radius , ref b1 , ref b2 , out aP , out bP );
        }
        public static bool Capsule_Line(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB,  float capsuleRadius,
            ref Vector3 b1, ref Vector3 b2 , out Vector3 aP , out Vector3 bP ) {
            // The segment touches the capsule when its distance from the capsule axis is within
            // the radius; Line_Line handles interior closest points and the four end-to-end
            // distances follow, each against the squared radius.
            if ( capsulePosAA != capsulePosAB && b1 != b2 ) {
                float sqr = (float) Math.Pow( capsuleRadius , 2 );
                if ( Line_Line( ref capsulePosAA , ref capsulePosAB , ref b1 , ref b2 , out aP , out bP ) ) {
                    Vector3 p = bP - aP;
                    if ( p.LengthSquared() <= sqr ) { return true; }
                }

                Vector3 pa	= b1 - capsulePosAA;
                if ( pa.LengthSquared() <= sqr ) {
                    aP	= capsulePosAA;
                    bP	= b1;
                    return true;
                }
                Vector3 pab	= b1 - capsulePosAB;
                if ( pab.LengthSquared() <= sqr ) {
                    aP	= capsulePosAB;
                    bP	= b1;
                    return true;
                }
                Vector3 pb	= b2 - capsulePosAA;
                if ( pb.LengthSquared() <= sqr ) {
                    aP	= capsulePosAA;
                    bP	= b2;
                    return true;
                }
                Vector3 t	= b2 - capsulePosAB;
                if ( t.LengthSquared() <= sqr ) {
                    aP	= capsulePosAB;
                    bP	= b2;
                    return true;
                }
            }
            else if ( capsulePosAA != capsulePosAB ) {
                // The segment is a single point b1, tested against the capsule by Dot_Capsule.
                bP		= b1;
                if ( Dot_Capsule( ref b1, ref capsulePosAA, ref capsulePosAB, capsuleRadius, out aP ) ) { return true; }
            }
            else if ( b1 != b2 ) {
                // The capsule axis is a single point, so the capsule is a sphere at capsulePosAA
                // tested against the segment.
                aP		= capsulePosAA;
                if ( Line_Sphere( ref b1, ref b2, ref capsulePosAA, capsuleRadius, out bP ) ) { return true; }
            }
            aP		= capsulePosAA;
            bP		= b1;
            return false;
        }

        /// <summary>
        /// カプセル↔球
        /// </summary>
        public static bool Capsule_Sphere(
            ref Capsule a , ref Sphere b , out Vector3 aP ) {
            return Capsule_Sphere( ref a.posA , ref a.posB , a.radius , ref b.pos , b.radius , out aP );
        }
        public static bool Capsule_Sphere(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleRadius,
            ref Vector3 sphereCenter , float sphereRadius, out Vector3 aP ) {
            // The end spheres are tested with the framework's BoundingSphere.Intersects, and on
            // such a hit aP is the midpoint between that end and the sphere's centre. Otherwise
            // the sphere centre's foot on the axis must lie within the span and be strictly closer
            // than the sum of radii; aP is that foot even when it falls outside the span.
            BoundingSphere sphereB = new BoundingSphere( sphereCenter , sphereRadius );
            if ( capsulePosAA != capsulePosAB ) {
                BoundingSphere sphereA  = new BoundingSphere( capsulePosAA, capsuleRadius );
                if ( sphereA.Intersects( sphereB ) ) {
                    Vector3.Lerp(ref sphereA.Center, ref sphereCenter, 0.5f, out aP);
                    return true;
                }
                BoundingSphere sphereAB = new BoundingSphere( capsulePosAB, capsuleRadius );
                if ( sphereAB.Intersects( sphereB ) ) {
                    Vector3.Lerp(ref sphereAB.Center, ref sphereCenter, 0.5f, out aP);
                    return true;
                }

                // 直方判定
                Vector3 vec	= sphereAB.Center - sphereA.Center;
                // Example: axis (0,0,0)-(0,4,0) with radius 1 and a sphere at (2,2,0) with radius
                // 0.5. Both ends are √8 ≈ 2.83 away, more than 1.5; t = 8 / 16 = 0.5, aP =
                // (0,2,0), and a distance of 2 is not below 1.5, so false.
                float	t	= Vector3.Dot( sphereB.Center - sphereA.Center, vec ) / vec.LengthSquared();
                aP	= sphereA.Center + vec * t;
                if ( t < 0 ) { return false; }
                if ( t > 1 ) { return false; }
                float	distance	= ( aP - sphereB.Center ).Length();
                return ( distance < sphereA.Radius + sphereB.Radius );
            }
            else {
                BoundingSphere sphereA	= new BoundingSphere( capsulePosAA, capsuleRadius );
                if ( sphereA.Intersects( sphereB ) )
                {
                    Vector3.Lerp(ref sphereA.Center, ref sphereCenter, 0.5f, out aP);
                    return true;
                }
                aP	= capsulePosAA;
            }
            return false;
        }
        public static bool Capsule_Sphere(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleRadius,
            ref BoundingSphere sphereB, out Vector3 aP ) {
            return Capsule_Sphere(
                ref capsulePosAA, ref capsulePosAB, capsuleRadius,
                ref sphereB.Center, sphereB.Radius, out aP
            );
        }

        /// <summary>
        /// カプセル↔BoundingBox
        /// </summary>
        public static bool Capsule_Box(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleRadius,
            ref Vector3 bMin, ref Vector3 bMax, out Vector3 aP ) {
            // The axis is shifted toward the box centre by up to the radius, along the
            // perpendicular from the axis to that centre, and the shifted segment is tested with
            // Line_Box; the end spheres are tested after that. Example: axis (−5,0,0)-(5,0,0),
            // radius 1, box (−1,0.5,−1)-(1,3,1): centre y = 1.75, shift 1, segment at y = 1,
            // crossing the face x = −1 at (−1,1,0) inside the box, so true.
            if ( capsulePosAA != capsulePosAB ) {
                // 押し戻し方面を決めるにはベクトルを測る必要がある
                Vector3 center	= Vector3.Lerp( bMin, bMax, 0.5f );
                Vector3 dotLine;
                // The bool is ignored: the foot on the infinite axis line is used even when it
                // falls outside the span.
                Line_Dot( ref capsulePosAA, ref capsulePosAB, ref center , out dotLine );
                Vector3 lengthPos	= center - dotLine;
                float length	= lengthPos.Length();
                // If the box centre lies on the axis, no direction can be taken, so the segment is
                // tested unshifted.
                if ( length > 0 ) {
                    lengthPos.Normalize();
                }
                length	= Math.Min( length, capsuleRadius );
                Vector3 lineOffsetA		= capsulePosAA + lengthPos * length;
                Vector3 lineOffsetB		= capsulePosAB + lengthPos * length;

                if ( Line_Box( ref lineOffsetA, ref lineOffsetB, ref bMin, ref bMax, out dotLine ) ) {
                    aP = dotLine;
                    return true;
                }

                // 天面,地面判定
                BoundingBox boxDest		= new BoundingBox( bMin, bMax );
                // The framework's BoundingBox.Intersects(BoundingSphere) checks the sphere at each
                // end of the axis, reporting that end on a hit.
                BoundingSphere sphereA	= new BoundingSphere( capsulePosAA, capsuleRadius );
                if ( boxDest.Intersects( sphereA ) ) {
                    aP	= capsulePosAA;
                    return true;
                }
                BoundingSphere sphereAB	= new BoundingSphere( capsulePosAB, capsuleRadius );
                if ( boxDest.Intersects( sphereAB ) ) {
                    aP	= capsulePosAB;
                    return true;
                }
            }
            else {
                // A zero-length capsule is a single sphere, tested against the box directly.
                BoundingBox boxDest		= new BoundingBox( bMin, bMax );
                BoundingSphere sphereA	= new BoundingSphere( capsulePosAA, capsuleRadius );
                if ( boxDest.Intersects( sphereA ) ) {
                    aP	= capsulePosAA;
                    return true;
                }
            }
            aP	= capsulePosAA;
            return false;
        }
        public static bool Capsule_Box(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleRadius,
            ref BoundingBox box, out Vector3 aP ) {
            return Capsule_Box( ref capsulePosAA, ref capsulePosAB, capsuleRadius, ref box.Min, ref box.Max, out aP );
        }

        /// <summary>
        /// カプセル↔平面・三角
        /// </summary>
        public static bool Capsule_Triangle(
            ref Vector3 capsulePosAA, ref Vector3 capsulePosAB, float capsuleRadius,
            ref Vector3 v0, ref Vector3 v1, ref Vector3 v2,
            ref Vector3 planeNormal , out Vector3 resultP ) {
            // Tries in turn the axis piercing the triangle, each end sphere, and the axis passing
            // strictly within the radius of an edge; resultP is the point of whichever test
            // succeeds. planeNormal must be unit length and oriented as PlaneNormal gives it. On a
            // miss resultP holds the output of the last Sphere_Triangle call.
            if ( capsulePosAA != capsulePosAB ) {
                if ( Line_Triangle( ref capsulePosAA, ref capsulePosAB, ref v0, ref v1, ref v2, ref planeNormal, out resultP ) ) { return true; }
                if ( Sphere_Triangle( ref capsulePosAA , capsuleRadius , ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP ) ) { return true; }
                if ( Sphere_Triangle( ref capsulePosAB , capsuleRadius , ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP ) ) { return true; }

                Vector3 aP, bP;
                if ( Line_Line( ref capsulePosAA , ref capsulePosAB , ref v0 , ref v1 , out aP , out bP ) && Vector3.Distance( aP , bP )<capsuleRadius  ) { resultP = aP; return true; }
                if ( Line_Line( ref capsulePosAA , ref capsulePosAB , ref v1 , ref v2 , out aP , out bP ) && Vector3.Distance( aP , bP )<capsuleRadius  ) { resultP = aP; return true; }
                if ( Line_Line( ref capsulePosAA , ref capsulePosAB , ref v2 , ref v0 , out aP , out bP ) && Vector3.Distance( aP , bP )<capsuleRadius  ) { resultP = aP; return true; }
            }
            else {
                if ( Sphere_Triangle( ref capsulePosAA , capsuleRadius , ref v0 , ref v1 , ref v2 , ref planeNormal , out resultP ) ) { return true; }
            }
            return false;
        }

        /// <summary>
        /// 面法線計算
        /// </summary>
        public static void PlaneNormal( ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , out Vector3 normal ) {
            // Returns the unit normal of (v2 − v1) × (v1 − v0). For v0 = (0,0,0), v1 = (1,0,0), v2
            // = (0,1,0), counter-clockwise seen from +Z, the normal is (0,0,−1). The triangle
            // tests that compare normals rely on this same orientation.
            Vector3 v0v1	= v1 - v0;
            Vector3 v1v2	= v2 - v1;
            Vector3.Cross( ref v1v2, ref v0v1, out normal );
            normal.Normalize();
        }

        /// <summary>
        /// 擦すベクトルを算出
        /// </summary>
        public static void WallScratchVector( ref Vector3 front , ref Vector3 normal , out Vector3 result ) {
            // Removes from front its component along normal, which must be unit length for the
            // removal to be exact, leaving the direction of sliding along the wall. Example: front
            // (1,0,−1) and normal (0,0,1) give (1,0,0). When front is parallel to the normal
            // nothing remains, and the normal itself is returned.
            result	= front - Vector3.Dot( front, normal ) * normal;
            if ( result.LengthSquared() > 0 ) {
                result.Normalize();
            }
            else {
                result	= normal;
            }
        }

        /// <summary>
        /// シリンダー↔シリンダー
        /// 修正完了
        /// </summary>
        public static bool Cylinder_Cylinder(
            ref Vector3 cylinderPosAA , ref Vector3 cylinderPosAB , float cylinderRadiusA ,
            ref Vector3 cylinderPosBA , ref Vector3 cylinderPosBB , float cylinderRadiusB ,
            out Vector3 aP , out Vector3 bP ) {
            // The same checks as Capsule_Capsule, against the sum of radii, with extra conditions.
            // An end's foot on the other axis counts only when the foot is on or outside the cap
            // plane through that end, on the side away from the rest of its cylinder. An
            // end-to-end pair counts only when a rim point of one end, built toward the other end,
            // has its foot within the other axis's span.
            if ( cylinderPosAA != cylinderPosAB && cylinderPosBA != cylinderPosBB ) {
                float sqr = (float) Math.Pow( cylinderRadiusA + cylinderRadiusB , 2 );
                // AB間	AC間	CD間	BD間に衝突判定があれば
                if ( Line_Line( ref cylinderPosAA , ref cylinderPosAB , ref cylinderPosBA , ref cylinderPosBB , out aP , out bP ) ) {
                    Vector3 p = bP - aP;
                    if ( p.LengthSquared() <= sqr ) { return true; }
                }
                // AB-C判定
                Vector3 pp;
                if ( Line_Dot( ref cylinderPosAA , ref cylinderPosAB , ref cylinderPosBA , out aP ) ) {
                    bP	 = cylinderPosBA;
                    pp	 = cylinderPosBA - aP;
                    if ( pp.LengthSquared() <= sqr ) {
                        // capNormal points from BA toward BB, so a Dot_Plane value of zero or less
                        // puts A's foot on BA's cap plane or outside it.
                        Vector3 capNormal = cylinderPosBB - cylinderPosBA;
                        capNormal.Normalize();
                        if (Dot_Plane( ref aP , ref cylinderPosBA , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                // AB-D判定
                Vector3 pb;
                if ( Line_Dot( ref cylinderPosAA , ref cylinderPosAB , ref cylinderPosBB , out aP ) ) {
                    bP	 = cylinderPosBB;
                    pb	 = cylinderPosBB - aP;
                    if ( pb.LengthSquared() <= sqr ) {
                        Vector3 capNormal = cylinderPosBA - cylinderPosBB;
                        capNormal.Normalize();
                        if (Dot_Plane( ref aP , ref cylinderPosBB , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                // CD-A判定
                Vector3 pc;
                if ( Line_Dot( ref cylinderPosBA , ref cylinderPosBB , ref cylinderPosAA , out bP ) ) {
                    aP	 = cylinderPosAA;
                    pc	 = cylinderPosAA - bP;
                    if ( pc.LengthSquared() <= sqr ) {
                        Vector3 capNormal = cylinderPosAB - cylinderPosAA;
                        capNormal.Normalize();
                        if (Dot_Plane( ref bP , ref cylinderPosAA , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                // CD-B判定
                Vector3 pd;
                if ( Line_Dot( ref cylinderPosBA , ref cylinderPosBB , ref cylinderPosAB , out bP ) ) {
                    aP	 = cylinderPosAB;
                    pd	 = cylinderPosAB - bP;
                    if ( pd.LengthSquared() <= sqr ) {
                        Vector3 capNormal = cylinderPosAA - cylinderPosAB;
                        capNormal.Normalize();
                        if (Dot_Plane( ref bP , ref cylinderPosAB , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                // AC判定
                Vector3 pe	= cylinderPosBA - cylinderPosAA;
                // normal = axisA × (axisA × pe) is pe's component perpendicular to A's axis,
                // negated; its length is radius A times the sine of the angle between pe and the
                // axis. rimA0 and rimA1 lie on either side of AA in the plane of A's axis and B's
                // end, and only whether a rim point's foot lies within B's span is checked.
                if ( pe.LengthSquared() <= sqr ) {
                    pe.Normalize();
                    Vector3 axisA = cylinderPosAA - cylinderPosAB;
                    axisA.Normalize();
                    Vector3 normal = Vector3.Cross( axisA , Vector3.Cross( axisA , pe) );
                    normal *= cylinderRadiusA;

                    Vector3 rimA0= cylinderPosAA + normal;
                    Vector3 rimA1	= cylinderPosAA - normal;
                    if (Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref rimA0, out bP )
                        || Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref rimA1, out bP ) ) {
                        aP		= cylinderPosAA;
                        return true;
                    }

                    Vector3 axisB	= cylinderPosBA - cylinderPosBB;
                    axisB.Normalize();
                    Vector3 normal2	= Vector3.Cross( axisB , Vector3.Cross( axisB , pe ) );
                    normal2 *= cylinderRadiusB;

                    Vector3 rimB0	= cylinderPosBA + normal2;
                    Vector3 rimB1	= cylinderPosBA - normal2;
                    if (Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref rimB0, out aP )
                        || Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref rimB1, out aP ) ) {
                        bP		= cylinderPosBA;
                        return true;
                    }
                }
                // BD判定
                Vector3 pf	= cylinderPosBA - cylinderPosAB;
                // The same rim test for A's end AB paired with B's end BA, building rim points
                // around AB and then around BA.
                if ( pf.LengthSquared() <= sqr ) {
                    pf.Normalize();
                    Vector3 t	= cylinderPosAA - cylinderPosAB;
                    t.Normalize();
                    Vector3 normal =	Vector3.Cross( t , Vector3.Cross( t ,  pf ) );
                    normal *= cylinderRadiusA;

                    Vector3 v	=	cylinderPosAB + normal;
                    Vector3 w	=	cylinderPosAB - normal;
                    if (
                        Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref v, out bP )
                        ||Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref w, out bP )
                    ) {
                        aP		= cylinderPosAB;
                        return true;
                    }

                    Vector3 e	= cylinderPosBA - cylinderPosBB;
                    e.Normalize();
                    Vector3 normal2	= 	Vector3.Cross( e , Vector3.Cross( e , pf ) );
                    normal2 *= cylinderRadiusB;

                    Vector3 u	= cylinderPosBA + normal2;
                    Vector3 q	= cylinderPosBA - normal2;
                    if (
                        Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref u, out aP )
                        ||Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref q, out aP )
                    ) {
                        bP		= cylinderPosBA;
                        return true;
                    }
                }
                // CD判定

                Vector3 pg	= cylinderPosBB - cylinderPosAA;
                // The same rim test for A's end AA paired with B's end BB.
                if ( pg.LengthSquared() <= sqr ) {
                    pg.Normalize();
                    Vector3 t	= cylinderPosAA - cylinderPosAB;
                    t.Normalize();
                    Vector3 normal	= Vector3.Cross( t , Vector3.Cross( t , pg ) );
                    normal *= cylinderRadiusA;

                    Vector3 vb =	cylinderPosAA + normal;
                    Vector3 wb =	cylinderPosAA - normal;
                    if (
                        Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref vb, out bP )
                        ||Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref wb, out bP )
                    ) {
                        aP		= cylinderPosAA;
                        return true;
                    }

                    Vector3 e	= cylinderPosBA - cylinderPosBB;
                    e.Normalize();
                    Vector3 normal2	= Vector3.Cross( e , Vector3.Cross( e , pg ) );
                    normal2 *= cylinderRadiusB;

                    Vector3 vAAB =	cylinderPosBB + normal2;
                    Vector3 wCCD =	cylinderPosBB - normal2;
                    if (
                        Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref vAAB, out aP )
                        ||Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref wCCD, out aP )
                    ) {
                        bP		= cylinderPosBB;
                        return true;
                    }
                }
                // BC判定
                Vector3 ph	= cylinderPosBB - cylinderPosAB;
                // The same rim test for A's end AB paired with B's end BB.
                if ( ph.LengthSquared() <= sqr ) {
                    ph.Normalize();
                    Vector3 t	= cylinderPosAA - cylinderPosAB;
                    t.Normalize();
                    Vector3 normal	= Vector3.Cross( t , Vector3.Cross( t , ph ) );
                    normal *= cylinderRadiusA;

                    Vector3 v =cylinderPosAB + normal;
                    Vector3 w =cylinderPosAB - normal;
                    if (
                        Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref v, out bP )
                        ||Line_Dot( ref cylinderPosBA, ref cylinderPosBB, ref w, out bP )
                    ) {
                        aP		= cylinderPosAB;
                        return true;
                    }
                    Vector3 e	= cylinderPosBA - cylinderPosBB;
                    e.Normalize();
                    Vector3 normal2	= Vector3.Cross( e , Vector3.Cross( e , ph ) );
                    normal2 *= cylinderRadiusB;

                    Vector3 u =cylinderPosBB + normal2;
                    Vector3 x =cylinderPosBB - normal2;
                    if (
                        Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref u, out aP )
                        ||Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref x, out aP )
                    ) {
                        bP		= cylinderPosBB;
                        return true;
                    }
                }
            }
            // Reached on every miss, and directly when either axis is a single point.
            aP		= cylinderPosAA;
            bP		= cylinderPosBA;
            return false;
        }

        /// <summary>
        /// シリンダー↔カプセル
        /// </summary>
        public static bool Cylinder_Capsule(
            ref Vector3 cylinderPosAA , ref Vector3 cylinderPosAB , float cylinderRadiusA ,
            ref Vector3 capsulePosBA , ref Vector3 capsulePosBB , float capsuleRadiusB ,
            out Vector3 aP , out Vector3 bP ) {
            // Like Cylinder_Cylinder with the capsule as B: the cap-plane condition applies only
            // to feet on the capsule axis from the cylinder's ends. Each end-to-end pair first
            // tries the cylinder's rim points, then accepts the pair when the ends are strictly
            // closer than the capsule radius.
            if ( cylinderPosAA != cylinderPosAB && capsulePosBA != capsulePosBB ) {
                float sqr = (float) Math.Pow( cylinderRadiusA + capsuleRadiusB , 2 );
                if ( Line_Line( ref cylinderPosAA , ref cylinderPosAB , ref capsulePosBA , ref capsulePosBB , out aP , out bP ) ) {
                    Vector3 p = bP - aP;
                    if ( p.LengthSquared() <= sqr ) { return true; }
                }
                if ( Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref capsulePosBA, out aP ) && ( capsulePosBA - aP ).LengthSquared() <= sqr ) { bP = capsulePosBA; return true; }
                if ( Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref capsulePosBB, out aP ) && ( capsulePosBB - aP ).LengthSquared() <= sqr ) { bP = capsulePosBB; return true; }
                if ( Line_Dot( ref capsulePosBA, ref capsulePosBB, ref cylinderPosAA, out bP ) ) {
                    aP	 = cylinderPosAA;
                    Vector3 pc	 = cylinderPosAA - bP;
                    if ( pc.LengthSquared() <= sqr ) {
                        Vector3 capNormal = cylinderPosAB - cylinderPosAA;
                        capNormal.Normalize();
                        if (Dot_Plane( ref bP , ref cylinderPosAA , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                if ( Line_Dot( ref capsulePosBA, ref capsulePosBB, ref cylinderPosAB, out bP ) ) {
                    aP	 = cylinderPosAB;
                    Vector3 pd	 = cylinderPosAB - bP;
                    if ( pd.LengthSquared() <= sqr ) {
                        Vector3 capNormal = cylinderPosAA - cylinderPosAB;
                        capNormal.Normalize();
                        if (Dot_Plane( ref bP , ref cylinderPosAB , ref capNormal ) <= 0)
                        { return true; }
                    }
                }
                Vector3 pe = capsulePosBA - cylinderPosAA;
                if ( pe.LengthSquared() <= sqr ) {
                    // t keeps the end-to-end distance before pe is normalised, for the
                    // capsule-radius check further down.
                    float t = pe.Length();
                    pe.Normalize();
                    Vector3 axisA = cylinderPosAA - cylinderPosAB;
                    axisA.Normalize();
                    Vector3 normal = Vector3.Cross( axisA , Vector3.Cross( axisA , pe) );
                    normal *= cylinderRadiusA;

                    Vector3 rimA0= cylinderPosAA + normal;
                    Vector3 rimA1	= cylinderPosAA - normal;
                    if (Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA0, out bP )
                        || Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA1, out bP ) ) {
                        aP		= cylinderPosAA;
                        return true;
                    }
                    if ( t < capsuleRadiusB ) {
                        aP	= cylinderPosAA;
                        bP	= capsulePosBA;
                        return true;
                    }
                }
                Vector3 pf = capsulePosBA - cylinderPosAB;
                if ( pf.LengthSquared() <= sqr ) {
                    float t = pf.Length();
                    pf.Normalize();
                    Vector3 axisA = cylinderPosAA - cylinderPosAB;
                    axisA.Normalize();
                    Vector3 normal = Vector3.Cross( axisA , Vector3.Cross( axisA , pf) );
                    normal *= cylinderRadiusA;

                    Vector3 rimA0= cylinderPosAB + normal;
                    Vector3 rimA1	= cylinderPosAB - normal;
                    if (Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA0, out bP )
                        || Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA1, out bP ) ) {
                        aP		= cylinderPosAB;
                        return true;
                    }
                    if ( t < capsuleRadiusB ) {
                        aP	= cylinderPosAB;
                        bP	= capsulePosBA;
                        return true;
                    }
                }

                Vector3 pg = capsulePosBB - cylinderPosAA;
                if ( pg.LengthSquared() <= sqr ) {
                    float t = pg.Length();
                    pg.Normalize();
                    Vector3 axisA = cylinderPosAA - cylinderPosAB;
                    axisA.Normalize();
                    Vector3 normal = Vector3.Cross( axisA , Vector3.Cross( axisA , pg) );
                    normal *= cylinderRadiusA;

                    Vector3 rimA0= cylinderPosAA + normal;
                    Vector3 rimA1	= cylinderPosAA - normal;
                    if (Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA0, out bP )
                        || Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA1, out bP ) ) {
                        aP		= cylinderPosAA;
                        return true;
                    }
                    if ( t < capsuleRadiusB ) {
                        aP	= cylinderPosAA;
                        bP	= capsulePosBB;
                        return true;
                    }
                }
                Vector3 ph = capsulePosBB - cylinderPosAB;
                if ( ph.LengthSquared() <= sqr ) {
                    float t = ph.Length();
                    ph.Normalize();
                    Vector3 axisA = cylinderPosAA - cylinderPosAB;
                    axisA.Normalize();
                    Vector3 normal = Vector3.Cross( axisA , Vector3.Cross( axisA , ph) );
                    normal *= cylinderRadiusA;

                    Vector3 rimA0= cylinderPosAB + normal;
                    Vector3 rimA1	= cylinderPosAB - normal;
                    if (Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA0, out bP )
                        || Line_Dot( ref capsulePosBA, ref capsulePosBB, ref rimA1, out bP ) ) {
                        aP		= cylinderPosAB;
                        return true;
                    }
                    if ( t < capsuleRadiusB ) {
                        aP	= cylinderPosAB;
                        bP	= capsulePosBB;
                        return true;
                    }
                }
            }
            else if ( cylinderPosAA != cylinderPosAB ) {
                // The capsule axis is a single point, so the capsule is a sphere tested with
                // Cylinder_Sphere; a cylinder with a single-point axis falls through to false.
                bP		= capsulePosBA;
                if ( Cylinder_Sphere( ref cylinderPosAA, ref cylinderPosAB ,cylinderRadiusA, ref capsulePosBA , capsuleRadiusB , out aP ) ) { return true; }
            }

            aP		= cylinderPosAA;
            bP		= capsulePosBA;

            return false;
        }

        /// <summary>
        /// シリンダー↔シリンダー・球
        /// </summary>
        public static bool Cylinder_Sphere(
            ref Cylinder a , ref Sphere b , out Vector3 aP ) {
            return Cylinder_Sphere( ref a.posA , ref a.posB , a.radius , ref b.pos , b.radius , out aP );
        }
        public static bool Cylinder_Sphere(
            ref Vector3 cylinderPosAA, ref Vector3 cylinderPosAB, float cylinderRadius,
            ref Vector3 sphereCenter , float sphereRadius, out Vector3 aP ) {
            // Projects the sphere centre onto the axis line. A foot beyond an end is allowed up to
            // the sphere radius past that end; then the distance from the foot must be strictly
            // less than the sum of radii. Example: axis (0,0,0)-(0,4,0), radius 1, sphere (0,5,0)
            // with radius 1.5: t = 1.25, foot (0,5,0), 1 past the end ≤ 1.5, distance 0 < 2.5, so
            // true.
            BoundingSphere sphereB = new BoundingSphere( sphereCenter , sphereRadius );
            if ( cylinderPosAA != cylinderPosAB ) {
                Vector3 p	= cylinderPosAB - cylinderPosAA;
                float	t	= Vector3.Dot( sphereB.Center - cylinderPosAA , p ) / p.LengthSquared();
                aP	= cylinderPosAA + p * t;
                if ( t < 0 ) {
                    Vector3 vectorDot	= cylinderPosAA - aP;	// 円柱と線分の距離
                    float	pastEnd	= vectorDot.Length();
                    if ( pastEnd > sphereB.Radius ) {
                        return false;
                    }
                }
                else if ( t > 1 ) {
                    Vector3 vectorDot	= cylinderPosAB - aP;	// 円柱と線分の距離
                    float	pastEnd	= vectorDot.Length();
                    if ( pastEnd > sphereB.Radius ) {
                        return false;
                    }
                }
                float	len	= ( aP - sphereB.Center ).Length();
                return ( len < cylinderRadius + sphereB.Radius );
            }
            // A cylinder whose axis is a single point is never a hit.
            aP		= cylinderPosAA;
            return false;
        }
        public static bool Cylinder_Sphere(
            ref Vector3 cylinderPosAA, ref Vector3 cylinderPosAB, float cylinderRadius,
            ref BoundingSphere sphereB, out Vector3 aP ) {
            return Cylinder_Sphere(
                ref cylinderPosAA, ref cylinderPosAB, cylinderRadius,
                ref sphereB.Center, sphereB.Radius, out aP
            );
        }

        /// <summary>
        /// シリンダー↔BoundingBox
        /// </summary>
        public static bool Cylinder_Box(
            ref Vector3 cylinderPosAA, ref Vector3 cylinderPosAB, float cylinderRadius,
            ref Vector3 bMin, ref Vector3 bMax, out Vector3 aP ) {
            // The same shift of the axis toward the box centre as Capsule_Box, without the
            // end-sphere tests; a cylinder whose axis is a single point is never a hit.
            if ( cylinderPosAA != cylinderPosAB ) {
                // 押し戻し方面を決めるにはベクトルを測る必要がある
                Vector3 center	= Vector3.Lerp( bMin, bMax, 0.5f );
                Vector3 dotLine;
                Line_Dot( ref cylinderPosAA, ref cylinderPosAB, ref center , out dotLine );
                Vector3 lengthPos	= center - dotLine;
                float length	= lengthPos.Length();
                if ( length > 0 ) {
                    lengthPos.Normalize();
                }
                length	= Math.Min( length, cylinderRadius );
                Vector3 lineOffsetA		= cylinderPosAA + lengthPos * length;
                Vector3 lineOffsetB		= cylinderPosAB + lengthPos * length;

                if ( Line_Box( ref lineOffsetA, ref lineOffsetB, ref bMin, ref bMax, out dotLine ) ) {
                    aP = dotLine;
                    return true;
                }
            }
            aP	= cylinderPosAA;
            return false;
        }
        public static bool Cylinder_Box(
            ref Vector3 cylinderPosAA, ref Vector3 cylinderPosAB, float cylinderRadius,
            ref BoundingBox box, out Vector3 aP ) {
            return Cylinder_Box( ref cylinderPosAA, ref cylinderPosAB, cylinderRadius, ref box.Min, ref box.Max, out aP );
        }

        /// <summary>
        /// 球↔三角
        /// </summary>
        public static bool Sphere_Triangle( ref BoundingSphere sphere , ref Vector3 v0 , ref Vector3 v1 , ref Vector3 v2 , ref Vector3 planeNormal , out Vector3 posP ) {
            // 球と平面の距離を算出
            float distance	= Dot_Plane( ref sphere.Center , ref v0 , ref planeNormal  );

            // 表面位置
            posP	= sphere.Center - planeNormal * distance;

            // 表面位置が多角形の内側にあり半径よりも近ければヒット
            if ( Dot_Triangle( ref posP , ref v0 , ref v1 , ref v2 , ref planeNormal  )
                &&	Math.Abs( distance ) <= sphere.Radius
                ) {
                return true;
            }
            // 交差していない場合は、線分との距離を測る
            // V0-V1
            if ( Line_Dot( ref v0 , ref v1 , ref sphere.Center , out posP ) ) {
                // Same edge tests as the centre-and-radius overload, reading the framework
                // BoundingSphere's Center and Radius; posP keeps the last foot on a miss.
                Vector3 vectorDot	= posP - sphere.Center;	// 球と線分の距離
                distance	= vectorDot.Length();
                if ( distance <= sphere.Radius ) {
                    return true;
                }
            }
            // V1-V2
            if ( Line_Dot( ref v1 , ref v2 , ref sphere.Center , out posP ) ) {
                Vector3 vectorDot	= posP - sphere.Center;	// 球と線分の距離
                distance	= vectorDot.Length();
                if ( distance <= sphere.Radius ) {
                    return true;
                }
            }
            // V2-V0
            if ( Line_Dot( ref v2 , ref v0 , ref sphere.Center , out posP ) ) {
                distance	= ( posP - sphere.Center ).Length();
                if ( distance <= sphere.Radius ) {
                    return true;
                }
            }
            return false;
        }

        // BoundingSphere , BoundingBoxを計算で利用する
        public static void CreateFromPoints( Vector3[] pos , out BoundingSphere boundingSphere ) {
            // The sphere is centred on the middle of the points' axis-aligned bounds with half the
            // diagonal as radius, so it encloses every point but is not always the smallest such
            // sphere. Example: points (0,0,0) and (2,4,4) give diag (1,2,2), centre (1,2,2) and
            // radius 3.
            Vector3	p, q;
            p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
            q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

            foreach ( Vector3 v in pos ) {
                p.X	= Math.Min( p.X, v.X );
                p.Y	= Math.Min( p.Y, v.Y );
                p.Z	= Math.Min( p.Z, v.Z );
                q.X	= Math.Max( q.X, v.X );
                q.Y	= Math.Max( q.Y, v.Y );
                q.Z	= Math.Max( q.Z, v.Z );
            }
            Vector3	diag	= ( q - p ) / 2;

            boundingSphere.Center	= p + diag;
            boundingSphere.Radius	= diag.Length();
        }
        /// <summary>
        /// An empty array leaves Min at float.MaxValue and Max at float.MinValue, an inverted box
        /// that contains no point.
        /// </summary>
        public static void CreateFromPoints( Vector3[] pos , out BoundingBox boundingBox ) {
            Vector3	p, q;
            p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
            q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

            foreach ( Vector3 v in pos ) {
                p.X	= Math.Min( p.X, v.X );
                p.Y	= Math.Min( p.Y, v.Y );
                p.Z	= Math.Min( p.Z, v.Z );
                q.X	= Math.Max( q.X, v.X );
                q.Y	= Math.Max( q.Y, v.Y );
                q.Z	= Math.Max( q.Z, v.Z );
            }
            boundingBox.Min	= p;
            boundingBox.Max	= q;
        }
        /// <summary>
        /// Both results come from one pass over the points, with the same rules as the two
        /// single-result overloads.
        /// </summary>
        public static void CreateFromPoints( Vector3[] pos , out BoundingSphere boundingSphere, out BoundingBox boundingBox ) {
            Vector3	p, q;
            p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
            q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

            foreach ( Vector3 v in pos ) {
                p.X	= Math.Min( p.X, v.X );
                p.Y	= Math.Min( p.Y, v.Y );
                p.Z	= Math.Min( p.Z, v.Z );
                q.X	= Math.Max( q.X, v.X );
                q.Y	= Math.Max( q.Y, v.Y );
                q.Z	= Math.Max( q.Z, v.Z );
            }
            Vector3	diag	= ( q - p ) / 2;

            boundingSphere.Center	= p + diag;
            boundingSphere.Radius	= diag.Length();
            boundingBox.Min			= p;
            boundingBox.Max			= q;
        }

        /// <summary>
        /// AからBになる回転
        /// </summary>
        public static void GetA2BRotate( ref Vector3 vecA, ref Vector3 vecB , out Vector3 axis , out float radian ) {
            // Axis and angle that turn vecA's direction into vecB's. The angle is atan2(|A × B|,
            // A·B); both scale by |A||B|, so the inputs need not be unit length, and it lies in
            // 0..π. Example: A = (1,0,0), B = (0,1,0) give cos 0, sin 1, axis (0,0,1) and π/2.
            float	cos		= Vector3.Dot( vecA, vecB );	// 内積
            axis	= Vector3.Cross( vecA, vecB );			// 外積
            float	sin		= axis.Length();			// 外積の大きさ=sinθ
            if ( sin > 0 ) {
                radian	= (float) Math.Atan2( sin, cos );
                axis.Normalize();
            }
            else if ( cos >= 0 ) {
                // Same direction: no turn is needed, and A's direction serves as the axis with a
                // zero angle.
                axis	= vecA;
                axis.Normalize();
                radian	= 0;
            }
            else {
                // Opposite directions: any perpendicular axis gives a 180° turn, so one unit
                // vector of the complement basis is taken.
                Vector3 other;
                GenerateComplementBasis( out axis , out other , ref vecA );
                axis.Normalize();
                radian	= MathHelper.ToRadians( 180 );
            }
        }
        public static void GetA2BRotate( ref Vector3 vecA, ref Vector3 vecB , out Quaternion rotate ) {
            // Builds the quaternion from the axis and angle the overload above returns.
            Vector3	axis;
            float	radian;
            GetA2BRotate( ref vecA , ref vecB , out axis , out radian );
            rotate	= Quaternion.CreateFromAxisAngle( axis , radian );
        }
        public static void GetA2BRotate( Vector3 vecA, Vector3 vecB , out Vector3 axis , out float radian ) {
            GetA2BRotate( ref vecA , ref vecB , out axis , out radian );
        }
        public static void GetA2BRotate( Vector3 vecA, Vector3 vecB , out Quaternion rotate ) {
            GetA2BRotate( ref vecA, ref vecB, out rotate );
        }
        public static float GetYRotate( float vecX, float vecZ ) {
            // For (vecX, vecZ), a unit direction in the XZ plane, gives the angle from +Z toward
            // +X: asin(x) covers the half with z ≥ 0 and π − asin(x) the other half, so results
            // lie in −π/2..3π/2. Example: (0,−1) gives π and (−0.6,−0.8) gives about π + 0.6435. A
            // vecX outside −1..1 makes Math.Asin return NaN.
            float	rot	= 0;
            if ( vecZ >= 0 ) {
                rot	= (float) Math.Asin( vecX );
            }
            else {
                rot	= (float) ( Math.PI - Math.Asin( vecX ) );
            }
            return rot;
        }
        public static float GetXRotate( float vecY, float vecZ ) {
            // The same scheme as GetYRotate with vecY in place of vecX.
            float	rot	= 0;
            if ( vecZ >= 0 ) {
                rot	= (float) Math.Asin( vecY );
            }
            else {
                rot	= (float) ( Math.PI - Math.Asin( vecY ) );
            }
            return rot;
        }

        // Vector3 のMin , Max 取得
        public static void GetMinValue( ref Vector3 a, ref Vector3 b , out Vector3 result ) {
            // Per-component minimum, so the result can mix components of a and b.
            result	= new Vector3( Math.Min( a.X, b.X ), Math.Min( a.Y, b.Y ), Math.Min( a.Z, b.Z ) );
        }
        public static Vector3 GetMinValue( Vector3 a , Vector3 b ) {
            Vector3 result;
            GetMinValue(ref a, ref b, out result);
            return result;
        }
        public static void GetMaxValue( ref Vector3 a , ref Vector3 b, out Vector3 result ) {
            // Per-component maximum; together with GetMinValue it gives the corners of the box
            // around two points.
            result	= new Vector3( Math.Max( a.X, b.X ), Math.Max( a.Y, b.Y ), Math.Max( a.Z, b.Z ) );
        }
        public static Vector3 GetMaxValue( Vector3 a , Vector3 b ) {
            Vector3 result;
            GetMaxValue( ref a, ref b, out result );
            return result;
        }

        /// <summary>
        /// 球
        /// </summary>
        public struct Sphere {
            /// <summary>
            /// Centre and radius; the collision methods read these fields by ref.
            /// </summary>
            public Vector3	pos;						// !< 中心位置
            public float	radius;				// !< 半径

            public Sphere( float posX , float posY , float posZ , float fRadius ) {
                pos		= new Vector3( posX , posY , posZ );
                radius	= fRadius;
            }
            public Sphere( Vector3 p , float fRadius ) {
                pos		= p;
                radius	= fRadius;
            }
            public Sphere( Sphere src ) {
                pos		= src.pos;
                radius	= src.radius;
            }
            public void Copy( ref Sphere src ) {
                pos		= src.pos;
                radius	= src.radius;
            }
        }

        /// <summary>
        /// シリンダー
        /// </summary>
        public struct Cylinder {
            /// <summary>
            /// Axis from posA to posB with a radius; the collision code treats it with flat ends at
            /// posA and posB, as Triangle_Cylinder's slab shows.
            /// </summary>
            public Vector3	posA;						// !< 始点
            public Vector3	posB;						// !< 終点
            public float	radius;				// !< 半径

            public Cylinder( float posAX , float posAY , float posAZ , float posBX , float posBY , float posBZ , float fRadius ) {
                posA	= new Vector3( posAX , posAY , posAZ );
                posB	= new Vector3( posBX , posBY , posBZ );
                radius	= fRadius;
            }
            public Cylinder( Vector3 a , Vector3 b , float fRadius ) {
                posA	= a;
                posB	= b;
                radius	= fRadius;
            }
            /// <summary>
            /// Takes a capsule's axis ends and radius as they are.
            /// </summary>
            public Cylinder( Capsule src ) {
                posA	= src.posA;
                posB	= src.posB;
                radius	= src.radius;
            }
            public void Copy( ref Capsule src ) {
                posA	= src.posA;
                posB	= src.posB;
                radius	= src.radius;
            }
        }

        /// <summary>
        /// カプセル
        /// </summary>
        public struct Capsule {
            /// <summary>
            /// Axis ends and radius; the capsule tests add a sphere of the radius at posA and at
            /// posB.
            /// </summary>
            public Vector3	posA;						// !< 始点
            public Vector3	posB;						// !< 終点
            public float	radius;				// !< 半径

            public Capsule( float posAX , float posAY , float posAZ , float posBX , float posBY , float posBZ , float fRadius ) {
                posA	= new Vector3( posAX , posAY , posAZ );
                posB	= new Vector3( posBX , posBY , posBZ );
                radius	= fRadius;
            }
            public Capsule( Vector3 a , Vector3 b , float fRadius ) {
                posA	= a;
                posB	= b;
                radius	= fRadius;
            }
            public Capsule( Capsule src ) {
                posA	= src.posA;
                posB	= src.posB;
                radius	= src.radius;
            }
            public void Copy( ref Capsule src ) {
                posA	= src.posA;
                posB	= src.posB;
                radius	= src.radius;
            }
        }

        /// <summary>
        /// AABB
        /// </summary>
        public struct AABB {
            /// <summary>
            /// pos is the centre and lengthX, lengthY and lengthZ are half-extents, since
            /// UpdateVertex places the corners at pos ± length. The corners and bounds are caches:
            /// after changing pos or a length, call Update, which runs UpdateVertex before
            /// UpdateBounding, or use Offset for a pure move.
            /// </summary>
            public Vector3	pos;						// !< 中心位置
            public float	lengthX;					// !< X形状
            public float	lengthY;					// !< Y形状
            public float	lengthZ;					// !< Z形状

            public BoundingSphere boundingSphere;				// !< 球のバウンディング
            public BoundingBox boundingBox;						// !< 箱のバウンディング

            // 位置
            public Vector3 vertex0;
            /// <summary>
            /// Corner index bits: 4 for +X, 2 for +Y and 1 for +Z, so vertex0 is the all-minus
            /// corner and vertex7 the all-plus one.
            /// </summary>
            public Vector3 vertex1;
            public Vector3 vertex2;
            public Vector3 vertex3;
            public Vector3 vertex4;
            public Vector3 vertex5;
            public Vector3 vertex6;
            public Vector3 vertex7;

            // !===========================================================
            // ! インデックス
            // !==========================================================
            readonly static short[] BOXindex = {
                // y-plane2T
                2,3,1,1,0,2,
                // x-plane2T
                3,6,7,3,2,6,
                // -y-plane2T
                7,4,5,7,6,4,
                // -x-plane2T
                4,0,1,1,5,4,
                // z-plane2T
                3,7,1,7,5,1,
                // -z-plane2T
                0,6,2,0,4,6
            };
            // !==========================================================

            // 計算用
            Vector3 calcVertexX;
            Vector3 calcVertexY;
            Vector3 calcVertexZ;

            public AABB( AABB src ) {
                // Copies every field, cached corners and bounds included.
                this = src;
            }
            public void Update() {
                // The order matters: UpdateBounding reads the corners that UpdateVertex writes.
                UpdateVertex();
                UpdateBounding();
            }
            public void UpdateVertex() {
                vertex0.X	= pos.X + ( - lengthX );
                vertex0.Y	= pos.Y + ( - lengthY );
                vertex0.Z	= pos.Z + ( - lengthZ );
                vertex1.X	= pos.X + ( - lengthX );
                vertex1.Y	= pos.Y + ( - lengthY );
                vertex1.Z	= pos.Z + (   lengthZ );
                vertex2.X	= pos.X + ( - lengthX );
                vertex2.Y	= pos.Y + (   lengthY );
                vertex2.Z	= pos.Z + ( - lengthZ );
                vertex3.X	= pos.X + ( - lengthX );
                vertex3.Y	= pos.Y + (   lengthY );
                vertex3.Z	= pos.Z + (   lengthZ );
                vertex4.X	= pos.X + (   lengthX );
                vertex4.Y	= pos.Y + ( - lengthY );
                vertex4.Z	= pos.Z + ( - lengthZ );
                vertex5.X	= pos.X + (   lengthX );
                vertex5.Y	= pos.Y + ( - lengthY );
                vertex5.Z	= pos.Z + (   lengthZ );
                vertex6.X	= pos.X + (   lengthX );
                vertex6.Y	= pos.Y + (   lengthY );
                vertex6.Z	= pos.Z + ( - lengthZ );
                vertex7.X	= pos.X + (   lengthX );
                vertex7.Y	= pos.Y + (   lengthY );
                vertex7.Z	= pos.Z + (   lengthZ );
            }
            public void UpdateBounding() {
                // Bounding
                Vector3	p, q;
                // The box is the min and max of the eight corners; the sphere is centred on its
                // middle with half its diagonal as radius, √(lx² + ly² + lz²) for non-negative
                // half-extents.
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i = 0 ; i < 8 ; i ++ ) {
                    Vector3 v	= GetVertex( i );

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                boundingSphere.Center	= p + diag;
                boundingSphere.Radius	= diag.Length();

                boundingBox.Min	= p;
                boundingBox.Max	= q;
            }
            public Vector3 GetVertex( int i ) {
                // Any index outside 0..7 throws SystemException.
                switch ( i ) {
                    case 0 :
                        return vertex0;
                    case 1 :
                        return vertex1;
                    case 2 :
                        return vertex2;
                    case 3 :
                        return vertex3;
                    case 4 :
                        return vertex4;
                    case 5 :
                        return vertex5;
                    case 6 :
                        return vertex6;
                    case 7 :
                        return vertex7;
                    default : 
                        throw( new SystemException() );
                }
            }
            public void GetTriangle( int i , out Vector3 v0 , out Vector3 v1 , out Vector3 v2 ) {
                // The index table holds 36 entries, three per triangle and two triangles per face,
                // so i must be 0..11.
                v0	= GetVertex( BOXindex[ i * 3 + 0 ] );
                v1	= GetVertex( BOXindex[ i * 3 + 1 ] );
                v2	= GetVertex( BOXindex[ i * 3 + 2 ] );
            }
            public void GetTriangleBoundingSphere( int i , out BoundingSphere result ) {
                // Writes the triangle's corners into the calcVertex scratch fields, so the struct
                // itself changes; the sphere is built around the triangle's own bounds, as in
                // CreateFromPoints.
                calcVertexX	= GetVertex( BOXindex[ i * 3 + 0 ] );
                calcVertexY	= GetVertex( BOXindex[ i * 3 + 1 ] );
                calcVertexZ	= GetVertex( BOXindex[ i * 3 + 2 ] );

                Vector3	p, q;
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i2 = 0 ; i2 < 3 ; i2 ++ ) {
                    Vector3 v;
                    switch ( i2 ) {
                        case 0 :
                            v	= calcVertexX;
                            break;
                        case 1:
                            v	= calcVertexY;
                            break;
                        case 2:
                            v	= calcVertexZ;
                            break;
                        default :
                            throw( new SystemException() );
                    }

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                result			= new BoundingSphere();
                result.Center	= p + diag;
                result.Radius	= diag.Length();
            }
            public void Offset( Vector3 offset ) {
                // Shifts pos, bounds and every corner by the same offset, which gives what Update
                // would produce after moving pos; the half-extents are unchanged.
                pos	= pos + offset;
                boundingSphere.Center	= boundingSphere.Center + offset;
                boundingBox.Min	= boundingBox.Min + offset;
                boundingBox.Max	= boundingBox.Max + offset;
                vertex0	= vertex0 + offset;
                vertex1	= vertex1 + offset;
                vertex2	= vertex2 + offset;
                vertex3	= vertex3 + offset;
                vertex4	= vertex4 + offset;
                vertex5	= vertex5 + offset;
                vertex6	= vertex6 + offset;
                vertex7	= vertex7 + offset;
            }
        }

        /// <summary>
        /// OBB
        /// </summary>
        public struct OBB {
            /// <summary>
            /// pos is the centre and the half-extents lie along the axes that rot turns the world
            /// axes into. UpdateVertex derives rotnormalX, rotnormalY and rotnormalZ from rot, and
            /// OBB_Plane and OBB_OBB read those, so Update must run after rot changes and before
            /// testing. The bounding box is axis-aligned in world space around the rotated corners.
            /// </summary>
            public Vector3	pos;						// !< 中心位置
            public float	lengthX;					// !< X形状
            public float	lengthY;					// !< Y形状
            public float	lengthZ;					// !< Z形状

            public BoundingSphere boundingSphere;				// !< 球のバウンディング
            public BoundingBox boundingBox;						// !< 箱のバウンディング

            // 位置
            public Vector3 vertex0;
            public Vector3 vertex1;
            public Vector3 vertex2;
            public Vector3 vertex3;
            public Vector3 vertex4;
            public Vector3 vertex5;
            public Vector3 vertex6;
            public Vector3 vertex7;

            // !===========================================================
            // ! インデックス
            // !==========================================================
            readonly static short[] BOXindex = {
                // y-plane2T
                2,3,1,1,0,2,
                // x-plane2T
                3,6,7,3,2,6,
                // -y-plane2T
                7,4,5,7,6,4,
                // -x-plane2T
                4,0,1,1,5,4,
                // z-plane2T
                3,7,1,7,5,1,
                // -z-plane2T
                0,6,2,0,4,6
            };
            // !==========================================================

            // 計算用
            public Vector3 calcVertexX;
            public Vector3 calcVertexY;
            public Vector3 calcVertexZ;

            // 回転
            public Quaternion rot;
            /// <summary>
            /// Unit length when rot is a unit quaternion, as OBB_OBB's cosine and projection terms
            /// require.
            /// </summary>
            public Vector3 rotnormalX;
            public Vector3 rotnormalY;
            public Vector3 rotnormalZ;

            public OBB( OBB src ) {
                this = src;
            }
            public void Copy( ref OBB_EX src ) {
                // Copies every field the two structs share; the top offsets of OBB_EX have no
                // counterpart here and are dropped.
                pos			= src.pos			;
                lengthX		= src.lengthX		;
                lengthY		= src.lengthY		;
                lengthZ		= src.lengthZ		;
                boundingSphere	= src.boundingSphere ;
                boundingBox	= src.boundingBox	;
                vertex0		= src.vertex0		;
                vertex1		= src.vertex1		;
                vertex2		= src.vertex2		;
                vertex3		= src.vertex3		;
                vertex4		= src.vertex4		;
                vertex5		= src.vertex5		;
                vertex6		= src.vertex6		;
                vertex7		= src.vertex7		;
                calcVertexX	= src.calcVertexX	;
                calcVertexY	= src.calcVertexY	;
                calcVertexZ	= src.calcVertexZ	;
                rot			= src.rot			;
                rotnormalX	= src.rotnormalX	;
                rotnormalY	= src.rotnormalY	;
                rotnormalZ	= src.rotnormalZ	;
            }
            public void Update() {
                UpdateVertex();
                UpdateBounding();
            }
            public void UpdateVertex() {
                // The local axes are the world unit axes turned by rot, and every corner is pos
                // plus ± each half-extent along them.
                rotnormalX = Vector3.Transform( Vector3.UnitX , rot );
                rotnormalY = Vector3.Transform( Vector3.UnitY , rot );
                rotnormalZ = Vector3.Transform( Vector3.UnitZ , rot );
                vertex0	= pos + rotnormalX * ( - lengthX ) + rotnormalY * ( - lengthY ) + rotnormalZ * ( - lengthZ );
                vertex1	= pos + rotnormalX * ( - lengthX ) + rotnormalY * ( - lengthY ) + rotnormalZ * (   lengthZ );
                vertex2	= pos + rotnormalX * ( - lengthX ) + rotnormalY * (   lengthY ) + rotnormalZ * ( - lengthZ );
                vertex3	= pos + rotnormalX * ( - lengthX ) + rotnormalY * (   lengthY ) + rotnormalZ * (   lengthZ );
                vertex4	= pos + rotnormalX * (   lengthX ) + rotnormalY * ( - lengthY ) + rotnormalZ * ( - lengthZ );
                vertex5	= pos + rotnormalX * (   lengthX ) + rotnormalY * ( - lengthY ) + rotnormalZ * (   lengthZ );
                vertex6	= pos + rotnormalX * (   lengthX ) + rotnormalY * (   lengthY ) + rotnormalZ * ( - lengthZ );
                vertex7	= pos + rotnormalX * (   lengthX ) + rotnormalY * (   lengthY ) + rotnormalZ * (   lengthZ );
            }
            public void UpdateBounding() {
                // Bounding

                Vector3	p, q;
                // The bounds enclose the rotated corners, so the axis-aligned box grows with
                // rotation even when the half-extents do not change.
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i = 0 ; i < 8 ; i ++ ) {
                    Vector3 v	= GetVertex( i );

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                boundingSphere.Center	= p + diag;
                boundingSphere.Radius	= diag.Length();

                boundingBox.Min	= p;
                boundingBox.Max	= q;
            }
            public Vector3 GetVertex( int i ) {
                switch ( i ) {
                    case 0 :
                        return vertex0;
                    case 1 :
                        return vertex1;
                    case 2 :
                        return vertex2;
                    case 3 :
                        return vertex3;
                    case 4 :
                        return vertex4;
                    case 5 :
                        return vertex5;
                    case 6 :
                        return vertex6;
                    case 7 :
                        return vertex7;
                    default : 
                        throw( new SystemException() );
                }
            }
            public void GetTriangle( int i , out Vector3 v0 , out Vector3 v1 , out Vector3 v2 ) {
                v0	= GetVertex( BOXindex[ i * 3 + 0 ] );
                v1	= GetVertex( BOXindex[ i * 3 + 1 ] );
                v2	= GetVertex( BOXindex[ i * 3 + 2 ] );
            }
            public void GetTriangleBoundingSphere( int i , out BoundingSphere result ) {
                calcVertexX	= GetVertex( BOXindex[ i * 3 + 0 ] );
                calcVertexY	= GetVertex( BOXindex[ i * 3 + 1 ] );
                calcVertexZ	= GetVertex( BOXindex[ i * 3 + 2 ] );

                Vector3	p, q;
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i2 = 0 ; i2 < 3 ; i2 ++ ) {
                    Vector3 v;
                    switch ( i2 ) {
                        case 0 :
                            v	= calcVertexX;
                            break;
                        case 1:
                            v	= calcVertexY;
                            break;
                        case 2:
                            v	= calcVertexZ;
                            break;
                        default :
                            throw( new SystemException() );
                    }

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                result			= new BoundingSphere();
                result.Center	= p + diag;
                result.Radius	= diag.Length();
            }
            public void Offset( Vector3 offset ) {
                pos	= pos + offset;
                boundingSphere.Center	= boundingSphere.Center + offset;
                boundingBox.Min	= boundingBox.Min + offset;
                boundingBox.Max	= boundingBox.Max + offset;
                vertex0	= vertex0 + offset;
                vertex1	= vertex1 + offset;
                vertex2	= vertex2 + offset;
                vertex3	= vertex3 + offset;
                vertex4	= vertex4 + offset;
                vertex5	= vertex5 + offset;
                vertex6	= vertex6 + offset;
                vertex7	= vertex7 + offset;
            }
        }

        /// <summary>
        /// OBB
        /// </summary>
        public struct OBB_EX {
            /// <summary>
            /// Same as OBB, plus two offsets that raise the +Y corners in world Y: xLeftTopOffset
            /// for the −X side, corners 2 and 3, and xRightTopOffset for the +X side, corners 6 and
            /// 7. Only uses that read the corners see them: GetVertex, the bounds and the triangle
            /// test; the plane and box-pair tests use pos, half-extents and axes.
            /// </summary>
            public Vector3	pos;						// !< 中心位置
            public float	lengthX;					// !< X形状
            public float	lengthY;					// !< Y形状
            public float	lengthZ;					// !< Z形状

            public BoundingSphere boundingSphere;				// !< 球のバウンディング
            public BoundingBox boundingBox;						// !< 箱のバウンディング

            // 位置
            public Vector3 vertex0;
            public Vector3 vertex1;
            public Vector3 vertex2;
            public Vector3 vertex3;
            public Vector3 vertex4;
            public Vector3 vertex5;
            public Vector3 vertex6;
            public Vector3 vertex7;

            // !=================================================
            // ! インデックス
            // !=================================================
            readonly static short[] BOXindex = {
                // y-plane2T
                2,3,1,1,0,2,
                // x-plane2T
                3,6,7,3,2,6,
                // -y-plane2T
                7,4,5,7,6,4,
                // -x-plane2T
                4,0,1,1,5,4,
                // z-plane2T
                3,7,1,7,5,1,
                // -z-plane2T
                0,6,2,0,4,6
            };
            // !=================================================

            // 計算用
            public Vector3 calcVertexX;
            public Vector3 calcVertexY;
            public Vector3 calcVertexZ;

            // 回転
            public Quaternion rot;
            public Vector3 rotnormalX;
            public Vector3 rotnormalY;
            public Vector3 rotnormalZ;

            // 上部補正用
            public float xLeftTopOffset;
            public float xRightTopOffset;

            public OBB_EX( OBB_EX src ) {
                this = src;
            }
            /// <summary>
            /// Copies every shared field and resets both top offsets to zero.
            /// </summary>
            public void Copy( ref OBB src ) {
                pos			= src.pos			;
                lengthX		= src.lengthX		;
                lengthY		= src.lengthY		;
                lengthZ		= src.lengthZ		;
                boundingSphere	= src.boundingSphere ;
                boundingBox	= src.boundingBox	;
                vertex0		= src.vertex0		;
                vertex1		= src.vertex1		;
                vertex2		= src.vertex2		;
                vertex3		= src.vertex3		;
                vertex4		= src.vertex4		;
                vertex5		= src.vertex5		;
                vertex6		= src.vertex6		;
                vertex7		= src.vertex7		;
                calcVertexX	= src.calcVertexX	;
                calcVertexY	= src.calcVertexY	;
                calcVertexZ	= src.calcVertexZ	;
                rot			= src.rot			;
                rotnormalX	= src.rotnormalX	;
                rotnormalY	= src.rotnormalY	;
                rotnormalZ	= src.rotnormalZ	;
                xLeftTopOffset	= 0;
                xRightTopOffset	= 0;
            }
            public void Update() {
                UpdateVertex();
                UpdateBounding();
            }
            public void UpdateVertex() {
                rotnormalX = Vector3.Transform( Vector3.UnitX , rot );
                rotnormalY = Vector3.Transform( Vector3.UnitY , rot );
                rotnormalZ = Vector3.Transform( Vector3.UnitZ , rot );
                // X 左
                vertex0		= pos + rotnormalX * ( - lengthX    )
                    + rotnormalY * ( - lengthY )
                    + rotnormalZ * ( - lengthZ );
                vertex1		= pos + rotnormalX * ( - lengthX    )
                    + rotnormalY * ( - lengthY )
                    + rotnormalZ * (   lengthZ );
                vertex2		= pos + rotnormalX * ( - lengthX    )
                    + rotnormalY * (   lengthY )
                    + rotnormalZ * ( - lengthZ );
                // The offset is added to world Y after rotation, not along rotnormalY.
                vertex2.Y	+= xLeftTopOffset;// ** 補正
                vertex3		= pos + rotnormalX * ( - lengthX    )
                    + rotnormalY * (   lengthY )
                    + rotnormalZ * (   lengthZ );
                vertex3.Y	+= xLeftTopOffset;// ** 補正
                // X 右
                vertex4		= pos + rotnormalX * (   lengthX    )
                    + rotnormalY * ( - lengthY )
                    + rotnormalZ * ( - lengthZ );
                vertex5		= pos + rotnormalX * (   lengthX    )
                    + rotnormalY * ( - lengthY )
                    + rotnormalZ * (   lengthZ );
                vertex6		= pos + rotnormalX * (   lengthX    )
                    + rotnormalY * (   lengthY )
                    + rotnormalZ * ( - lengthZ );
                vertex6.Y	+= xRightTopOffset;// ** 補正
                vertex7		= pos + rotnormalX * (   lengthX    )
                    + rotnormalY * (   lengthY )
                    + rotnormalZ * (   lengthZ );
                vertex7.Y	+= xRightTopOffset;// ** 補正
            }
            public void UpdateBounding() {
                // Bounding

                Vector3	p, q;
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i = 0 ; i < 8 ; i ++ ) {
                    Vector3 v	= GetVertex( i );

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                boundingSphere.Center	= p + diag;
                boundingSphere.Radius	= diag.Length();

                boundingBox.Min	= p;
                boundingBox.Max	= q;
            }
            public Vector3 GetVertex( int i ) {
                switch ( i ) {
                    case 0 :
                        return vertex0;
                    case 1 :
                        return vertex1;
                    case 2 :
                        return vertex2;
                    case 3 :
                        return vertex3;
                    case 4 :
                        return vertex4;
                    case 5 :
                        return vertex5;
                    case 6 :
                        return vertex6;
                    case 7 :
                        return vertex7;
                    default : 
                        throw( new SystemException() );
                }
            }
            public void GetTriangle( int i , out Vector3 v0 , out Vector3 v1 , out Vector3 v2 ) {
                v0	= GetVertex( BOXindex[ i * 3 + 0 ] );
                v1	= GetVertex( BOXindex[ i * 3 + 1 ] );
                v2	= GetVertex( BOXindex[ i * 3 + 2 ] );
            }
            public void GetTriangleBoundingSphere( int i , out BoundingSphere result ) {
                calcVertexX	= GetVertex( BOXindex[ i * 3 + 0 ] );
                calcVertexY	= GetVertex( BOXindex[ i * 3 + 1 ] );
                calcVertexZ	= GetVertex( BOXindex[ i * 3 + 2 ] );

                Vector3	p, q;
                p	= new Vector3( float.MaxValue, float.MaxValue, float.MaxValue ); 
                q	= new Vector3( float.MinValue, float.MinValue, float.MinValue ); 

                for ( int i2 = 0 ; i2 < 3 ; i2 ++ ) {
                    Vector3 v;
                    switch ( i2 ) {
                        case 0 :
                            v	= calcVertexX;
                            break;
                        case 1:
                            v	= calcVertexY;
                            break;
                        case 2:
                            v	= calcVertexZ;
                            break;
                        default :
                            throw( new SystemException() );
                    }

                    p.X	= Math.Min( p.X, v.X );
                    p.Y	= Math.Min( p.Y, v.Y );
                    p.Z	= Math.Min( p.Z, v.Z );
                    q.X	= Math.Max( q.X, v.X );
                    q.Y	= Math.Max( q.Y, v.Y );
                    q.Z	= Math.Max( q.Z, v.Z );
                }

                Vector3	diag	= ( q - p ) / 2;
                result			= new BoundingSphere();
                result.Center	= p + diag;
                result.Radius	= diag.Length();
            }
            public void Offset( Vector3 offset ) {
                pos	= pos + offset;
                boundingSphere.Center	= boundingSphere.Center + offset;
                boundingBox.Min	= boundingBox.Min + offset;
                boundingBox.Max	= boundingBox.Max + offset;
                vertex0	= vertex0 + offset;
                vertex1	= vertex1 + offset;
                vertex2	= vertex2 + offset;
                vertex3	= vertex3 + offset;
                vertex4	= vertex4 + offset;
                vertex5	= vertex5 + offset;
                vertex6	= vertex6 + offset;
                vertex7	= vertex7 + offset;
            }
        }
    }
}
