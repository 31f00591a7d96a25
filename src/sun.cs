/*
 * Each turnFast call toggles the Clouds animator between speed 1 and 15, and this object's
 * Animator between 1 and 10.
 */
using UnityEngine;

public class sun : MonoBehaviour {

public Animator Clouds;
        public void turnFast(){
            //turn sun fast
            if(Clouds.speed ==15){
                    Clouds.speed =1;
                    gameObject.GetComponent<Animator>().speed =1;
            }else{
                    Clouds.speed = 15;
                    gameObject.GetComponent<Animator>().speed=10;
            }

        }
}
