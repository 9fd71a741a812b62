using UnityEngine;

namespace _01.Scripts.Ground
{ 
    /// <summary>
    /// A platform that follows the mouse, staying followHeight above the cursor.
    /// </summary>
    public class MTile : MonoBehaviour
    {
        public float followHeight;//마우스 y값에서 떨어질 높이
        public float speed = 2f;  //마우스를 따라갈 이동속도 설정
        Camera mainCamera;  //카메라 월드좌표로 변환
        void Start()
        {
            mainCamera = Camera.main;
        }

        // Update is called once per frame
        void Update()
        {
            if (Camera.main != null)
            {
                // 마우스 월드 좌표
                Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
                // Flattening to z = 0 keeps the tile on the 2D plane instead of at the camera's
                // depth.
                mouseWorldPos.z = 0f;

                // 마우스 y 위 followHeight만큼 위치
                Vector3 targetPos = new Vector3(mouseWorldPos.x, mouseWorldPos.y + followHeight, 0);

                // 부드럽게 이동
                transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
            }

        }
    }
}
