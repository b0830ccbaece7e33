/*
 * A first-in, first-out queue built on linked Node<T> items: EnQueue appends at rear, DeQueue
 * takes from head, and length tracks the count so DeQueue can detect an empty queue.
 */
using System;
using System.Collections.Generic;

namespace GarviVo.Converter.ConvertTools
{
    public class Node<T>
    {
        public T data;
        public Node<T> prior;
        public Node<T> next;

        public Node()
        {
            prior = null;
            next = null;
            data = default(T);
        }
    }

    public class Queue<T> : IDisposable
    {
        private Node<T> head; 
        private Node<T> rear;
        private int length;
        public int  Length
        {
            get { return length; }
        }

        public Queue()
        {
            head = rear = null;
            length = 0;
        }

        /// <summary>
        /// Clears both ends and the count so the same instance can be reused from empty.
        /// </summary>
        public void InitQueue()
        {
            head = rear = null;
            length = 0;
            GC.Collect();
        }

        public void EnQueue(T data)    
        {
            // On an empty queue the first node becomes both head and rear.
            if(rear == null)
            {
                rear = new Node<T>();
                head = rear;
                rear.data = data;
                ++length;
                return;
            }
            if(head == null)
                head = rear;
            rear.next = new Node<T>();
            rear.next.data = data;
            ++length;
            rear = rear.next;
        }

        /// <summary>
        /// On an empty queue it resets both ends and returns default(T), null for reference types,
        /// instead of throwing.
        /// </summary>
        public T DeQueue()  
        {
            if(length <= 0)
            {
                rear = head = null;
                return default(T);
            }
            T outstr;
            outstr = head.data;
            head = head.next;
            // Taking the last node also clears rear, so the next EnQueue starts a fresh chain.
            if(head == null)
                rear = null;
            --length;
            return outstr;
        }

        public void Dispose()
        { 
        }
    }
}
