/*
 * Each physics step moves this camera toward a point one unit above the Player found at start,
 * keeping its orthographic view inside the cameraBounds rectangles. updateCamera builds the view
 * rectangle at that target and tests its four corners against every bound. When each corner lies
 * in some bound, not necessarily the same one, the camera follows freely; otherwise it picks one
 * bound and clamps the centre so the view fits it. Switching to a different bound starts a
 * LOG-then-LINEAR easing tracked by frame count, and transitionNewPos applies whichever mode is
 * current. isPositionInBounds runs the same corner test for any point.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class CameraBehaviour : MonoBehaviour
{
    /// <summary>
    /// updateCamera overwrites both of these when a bound change starts easing, so inspector values
    /// last only until then.
    /// </summary>
    public CameraTransitions transitionMode = CameraTransitions.INSTANT;
    public float transitionFactor = 10.0f;
    /// <summary>
    /// Bound chosen on the previous call, null when none was; picking a different one while INSTANT
    /// starts the easing.
    /// </summary>
    private Rect? previousSelectedBound = null;
    [SerializeField]
    public Rect[] cameraBounds;
    private Camera currentCamera;
    private Player currentCharacter;
    private Vector3 nextPosition;
    /// <summary>
    /// Frames of LOG easing after a bound change, followed by boundCameraCatchupFrames more of
    /// LINEAR.
    /// </summary>
    private int boundCameraTransitionFrames = 10;
    private int boundCameraCatchupFrames = 5;
    /// <summary>
    /// Time.frameCount when the current easing began; null when none is running.
    /// </summary>
    private int? cameraFrameChange = null;

    public enum CameraTransitions
    {
        INSTANT,
        LOG,
        LINEAR
    };
    // Start is called before the first frame update
    void Start()
    {
        currentCamera = gameObject.GetComponent<Camera>();
        currentCharacter = FindObjectOfType<Player>();

        // The corner and clamping maths treat the view as an axis-aligned rectangle, which only
        // matches the render with zero rotation.
        transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// Example: size 5, aspect 2, point (10, 3) gives x 0, y -2, width 20, height 10.
    /// </summary>
    private Rect getCameraRect(Vector2 point, float size, float aspect) {
        return new Rect
        {
            width = size * 2 * aspect,
            height = size * 2,
            x = point.x - size * aspect,
            y = point.y - size
        };
    }

    private void updateCamera() {
        // Starting from the current position keeps z; only x and y are replaced by the target.
        nextPosition = transform.position;

        nextPosition.x = currentCharacter.transform.position.x;
        nextPosition.y = currentCharacter.transform.position.y + 1;

        Vector3 newTransform = transform.position;

        // View rectangle the camera would show if centred on the target, used for every corner
        // test below.
        Rect currentCameraBounds = getCameraRect(nextPosition, currentCamera.orthographicSize, currentCamera.aspect);

        int maxCorners = 0;
        Rect? maxCornerBound = null;

        List<KeyValuePair<Rect, bool[]>> boundCornersInside = new List<KeyValuePair<Rect, bool[]>>();
        


        // With no bounds the list stays empty, so no corner is covered, no bound is chosen and the
        // camera does not move this step.
        if (cameraBounds != null && cameraBounds.Length > 0) {
            foreach (Rect bound in cameraBounds) {
                boundCornersInside.Add(new KeyValuePair<Rect, bool[]>(bound, cornersInside(bound, currentCameraBounds)));
            }
        }

        // OR of corner flags across all bounds: a corner counts as covered if any bound contains
        // it, so the view may straddle overlapping bounds.
        bool[] maskedCorners = new bool[4];
        foreach (KeyValuePair<Rect, bool[]> pair in boundCornersInside) {
            for (int i = 0; i < pair.Value.Length; i++) {
                maskedCorners[i] |= pair.Value[i];
            }
            // A bound containing the target point itself is preferred; if several do, the last one
            // in the array wins.
            if (pair.Key.Contains(nextPosition)) {
                maxCornerBound = pair.Key;
            }
        }

        // Otherwise the first bound with the most corners inside is used; zero corners never
        // qualifies, so maxCornerBound can stay null.
        if (maxCornerBound == null) {
            foreach (KeyValuePair<Rect, bool[]> pair in boundCornersInside) {
                int currentCorners = 0;
                for (int i=0; i<pair.Value.Length; i++) {
                    if (pair.Value[i]) {
                        currentCorners += 1;
                    }
                }
                if (currentCorners > maxCorners) {
                    maxCorners = currentCorners;
                    maxCornerBound = pair.Key;
                }
            }
        }

        bool allCornersInsideBound = true;
        foreach (bool cornerValue in maskedCorners) {
            allCornersInsideBound &= cornerValue;
        }

        // Fully covered: go straight to the target, and a running LOG easing is cancelled so this
        // step is instant.
        if (allCornersInsideBound) {
            if (transitionMode == CameraTransitions.LOG) {
                transitionMode = CameraTransitions.INSTANT;
                cameraFrameChange = null;
            }
            newTransform.x = nextPosition.x;
            newTransform.y = nextPosition.y;
            transitionNewPos(newTransform);
        } else if (maxCornerBound != null) {
            // Entering a different bound switches to LOG with factor 9. Example: started at frame
            // 100, LOG runs until frame 110, LINEAR with steps of 1.5 until 115, then INSTANT
            // again.
            if (cameraFrameChange == null && transitionMode == CameraTransitions.INSTANT && previousSelectedBound != maxCornerBound) {
                transitionMode = CameraTransitions.LOG;
                transitionFactor = 9.0f;
                cameraFrameChange = Time.frameCount;
            } else if (cameraFrameChange != null && transitionMode == CameraTransitions.LOG) {
                if (boundCameraTransitionFrames <= Time.frameCount - cameraFrameChange) {
                    transitionMode = CameraTransitions.LINEAR;
                    transitionFactor = 1.5f;
                }
            } else if (cameraFrameChange != null && transitionMode == CameraTransitions.LINEAR) {
                if (boundCameraTransitionFrames + boundCameraCatchupFrames <= Time.frameCount - cameraFrameChange) {
                    transitionMode = CameraTransitions.INSTANT;
                    cameraFrameChange = null;
                }
            }

            // If the view spills out sideways, the centre is pinned half the rect width
            // (orthographicSize * aspect) in from the edge. If it spills on both sides, the left
            // edge wins.
            if (!((maxCornerBound.Value.xMin <= currentCameraBounds.xMin && maxCornerBound.Value.xMax >= currentCameraBounds.xMax))) {
                // Example: bound xMin 0, orthographicSize 5, aspect 2 and target x 3 give a view
                // xMin of -7, so the centre x becomes 10.
                if (maxCornerBound.Value.xMin >= currentCameraBounds.xMin) {
                    newTransform.x = maxCornerBound.Value.xMin + currentCamera.orthographicSize * currentCamera.aspect;
                } else if (maxCornerBound.Value.xMax <= currentCameraBounds.xMax) {
                    newTransform.x = maxCornerBound.Value.xMax - currentCamera.orthographicSize * currentCamera.aspect;
                }
            } else {
                newTransform.x = nextPosition.x;
            }

            // The same rule applies vertically, using half the rect height (orthographicSize); if
            // the view spills both ways, the bottom edge wins.
            if (!((maxCornerBound.Value.yMin <= currentCameraBounds.yMin && maxCornerBound.Value.yMax >= currentCameraBounds.yMax))) {
                // Example: bound yMin 0, orthographicSize 5 and target y 2 give a view yMin of -3,
                // so the centre y becomes 5.
                if (maxCornerBound.Value.yMin >= currentCameraBounds.yMin) {
                    newTransform.y = maxCornerBound.Value.yMin + currentCamera.orthographicSize;
                } else if (maxCornerBound.Value.yMax <= currentCameraBounds.yMax) {
                    newTransform.y = maxCornerBound.Value.yMax - currentCamera.orthographicSize;
                }
            } else {
                newTransform.y = nextPosition.y;
            }



            transitionNewPos(newTransform);
        }
        // Stored even when null or unchanged, so the next call can tell whether the chosen bound
        // switched.
        previousSelectedBound = maxCornerBound;
    }

    /// <summary>
    /// Returns whether a view centred on position, at the current size and aspect, would have each
    /// corner inside some bound; false when cameraBounds is null or empty. The camera is not moved.
    /// </summary>
    public bool isPositionInBounds(Vector2 position) {
        Rect currentCameraBounds = getCameraRect(position, currentCamera.orthographicSize, currentCamera.aspect);

        List<KeyValuePair<Rect, bool[]>> boundCornersInside = new List<KeyValuePair<Rect, bool[]>>();



        if (cameraBounds != null && cameraBounds.Length > 0) {
            foreach (Rect bound in cameraBounds) {
                boundCornersInside.Add(new KeyValuePair<Rect, bool[]>(bound, cornersInside(bound, currentCameraBounds)));
            }
        }

        bool[] maskedCorners = new bool[4];
        foreach (KeyValuePair<Rect, bool[]> pair in boundCornersInside) {
            for (int i = 0; i < pair.Value.Length; i++) {
                maskedCorners[i] |= pair.Value[i];
            }
        }

        bool allCornersInsideBound = true;
        foreach (bool cornerValue in maskedCorners) {
            allCornersInsideBound &= cornerValue;
        }

        return allCornersInsideBound; 
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// updateCamera runs once per physics step, while its easing schedule is measured in rendered
    /// frames through Time.frameCount.
    /// </summary>
    void FixedUpdate() {
        updateCamera();
    }

    /// <summary>
    /// Moves the camera toward newPos according to transitionMode, always keeping the current z.
    /// </summary>
    private void transitionNewPos(Vector3 newPos) {
        float newPosX = newPos.x;
        float newPosY = newPos.y;

        switch(transitionMode) {
            // LOG closes 1/transitionFactor of the remaining gap each call. Example: camera x 0,
            // target 9, factor 9 gives x 1, then about 1.89.
            case CameraTransitions.LOG: {

                //Logarithmic

                newPosX = transform.position.x - ((transform.position.x - newPos.x) / transitionFactor);
                newPosY = transform.position.y - ((transform.position.y - newPos.y) / transitionFactor);
                break;

            }
            // LINEAR moves at most transitionFactor units per call along a straight line. Example:
            // a gap of 4 with factor 1.5 moves 1.5; a gap of 1 closes fully.
            case CameraTransitions.LINEAR: {

                //Linear

                Vector2 differenceVector = transform.position - newPos;
                differenceVector = Vector2.ClampMagnitude(differenceVector, transitionFactor);

                newPosX = transform.position.x - differenceVector.x;
                newPosY = transform.position.y - differenceVector.y;
                break;
            }
            // newPos is left unchanged, so the camera jumps straight to the target.
            case CameraTransitions.INSTANT: {
                //Do nothing
                break;
            }
        }

        transform.position = new Vector3(newPosX, newPosY, transform.position.z);

    }

    /// <summary>
    /// Flags, in order, whether container holds (xMin, yMin), (xMin, yMax), (xMax, yMin) and (xMax,
    /// yMax) of rect; callers only count or OR them index by index.
    /// </summary>
    private bool[] cornersInside(Rect container, Rect rect) {
        return new bool[] { container.Contains(new Vector2(rect.x, rect.y)),
        container.Contains(new Vector2(rect.x, rect.yMax)),
        container.Contains(new Vector2(rect.xMax, rect.y)),
        container.Contains(new Vector2(rect.xMax, rect.yMax))};
    }
}
